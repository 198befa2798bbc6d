// Stand-in for the drive at the other end of the serial line: it does the drive's side of what
// Form1 sends, on stdin and stdout (socat joins them to a pseudo-terminal). The first byte of a
// frame tells its length. A 0x41 frame stores its 256 bytes in a flash that starts erased, a
// 0xFF read-back answers with the 256 bytes stored there, every other frame gets a one-byte reply.
// For the tests, "slow" waits 1 s before answering the wake-up and handshake frames (all but 0x41
// and 0xFF), and "locked" acknowledges 0x41 frames without storing them.
using System;
using System.IO;
using System.Threading;

namespace Drive
{
    static class Program
    {
        static int FrameLength(byte first)
        {
            switch (first)
            {
                case 0xF5: return 13;
                case 0x50: return 5;
                case 0x41: return 260;
                case 0xFF: return 3;
                default: return 1;
            }
        }

        static bool ReadFully(Stream input, byte[] frame, int offset, int count)
        {
            while (offset < count)
            {
                int n = input.Read(frame, offset, count - offset);
                if (n <= 0)
                    return false;
                offset += n;
            }
            return true;
        }

        static void Main(string[] args)
        {
            bool slow = Array.IndexOf(args, "slow") >= 0;
            bool locked = Array.IndexOf(args, "locked") >= 0;
            Stream input = Console.OpenStandardInput();
            Stream output = Console.OpenStandardOutput();
            byte[] flash = new byte[0x20000];
            for (int i = 0; i < flash.Length; i++)
                flash[i] = 0xFF;
            byte[] frame = new byte[260];
            // The program probes with 0x00 every 20 ms until it sees a reply, so only the first
            // probe after a frame is answered.
            bool awake = false;
            while (ReadFully(input, frame, 0, 1) && ReadFully(input, frame, 1, FrameLength(frame[0])))
            {
                if (frame[0] == 0x00 && awake)
                    continue;
                awake = frame[0] == 0x00;
                int offset = (frame[2] - 14) * 0x10000 + frame[1] * 0x100;
                if (frame[0] == 0x41 && !locked)
                    Array.Copy(frame, 3, flash, offset, 0x100);
                if (frame[0] == 0xFF)
                    output.Write(flash, offset, 0x100);
                else
                {
                    if (slow && frame[0] != 0x41)
                        Thread.Sleep(1000);
                    output.WriteByte(frame[0]);
                }
                output.Flush();
            }
        }
    }
}
