/*
 * Uploads an embedded firmware image to a device over a serial port from a single Windows form,
 * and offers a handshake-only test. The constructor fills the port list and loads the image into
 * data_buffer. button1_Click opens the chosen port at 9600 baud, probes with zero bytes until
 * something answers and exchanges a fixed sequence of frames. It then raises the rate, writes the
 * image in 512 blocks of 256 bytes, and reads each block back to compare it byte by byte. Each
 * step writes, sleeps and treats any received byte as an answer, giving up after 301 polls. Both
 * handlers block the UI thread until they finish, which is why label1 and progressBar1 are
 * repainted explicitly.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace M16CFlasher
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Scratch buffer shared between steps: a one-byte zero probe during the first handshake,
        /// then a 512-byte array whose first 260 bytes form each write frame. It is reassigned
        /// rather than cleared, so each step sets every byte it sends.
        /// </summary>
        private byte[] tmpbuf;

        public Form1()
        {
            InitializeComponent();
            // Port names are listed once, at construction, so a port added later is not shown.
            // comboBox1.Text, typed or picked, becomes PortName when a button is clicked, so an
            // empty or unknown name fails at Open and lands in the catch.
            this.comboBox1.Items.AddRange(System.IO.Ports.SerialPort.GetPortNames());
            // The whole image is held in memory. The flash loops read 0x200 blocks of 0x100 bytes
            // from it, so it must be at least 131072 bytes; a shorter image makes Array.Copy throw
            // inside the try.
            this.data_buffer = GS3_v1040_v1045.Properties.Resources.Firmware;
        }


        /// <summary>
        /// Polls the port up to retry + 1 times, sleeping timeout milliseconds before each check,
        /// and returns true as soon as any byte is waiting, after draining the counted bytes into a
        /// local array that is then dropped. It returns false when no poll found input; with
        /// timeout 10 and retry 300 that is 301 sleeps, about 3 s. Reply content is never
        /// inspected.
        /// </summary>
        private bool wait_for_response(int timeout, int retry)
        {
            bool flag = false;
            int num = 0;
            do
            {
                // Sleeping before the first check gives the device time to answer whatever was
                // written before the call.
                Thread.Sleep(timeout);
                if (this.VFD_UP_ComPort.BytesToRead > 0)
                {
                    byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                    int count;
                    int offset = 0;
                    // The loop ends once the reply is full, before a Read with a count of 0, which
                    // waits for more input under Mono.
                    // Bytes that arrive after BytesToRead was sampled stay queued.
                    while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                    {
                        offset += count;
                    }
                    // flag is set only after the drain, so a true result means the counted bytes
                    // were consumed from the port.
                    flag = true;
                    break;
                }
                num++;
            }
            while (num <= retry);
            num = 0;
            return flag;
        }


        /// <summary>
        /// Firmware image from the resources. Block b is bytes b*256 through b*256+255; blocks 0 to
        /// 255 are sent with third frame byte 14, blocks 256 to 511 with 15.
        /// </summary>
        private byte[] data_buffer;



        /// <summary>
        /// Runs the whole upgrade synchronously on the UI thread: handshake at 9600 baud, switch to
        /// 0xe100 (57600) baud, write 512 blocks, then verify 512 blocks. Each stage stops at the
        /// first timeout or mismatch with a message and a closed port. Success closes the port and
        /// the form.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Counts polls in each wait loop and is reset before every loop. After a loop, num >
            // 300 means all 301 polls found no input, while a break leaves it at 300 or less.
            int num = 0;
            // Shared command buffer. Each Write sends only its first 1, 3, 5 or 13 bytes, so bytes
            // left over from an earlier frame are never sent.
            byte[] buffer = new byte[13];
            // Disabled for the run to block a second click; the finally re-enables it, also after
            // each early return inside the try.
            this.button1.Enabled = false;
            // All settings are applied before Open. PortName, which cannot change on an open port, is
            // set just before it, inside the try, so that an empty name is reported there.
            this.VFD_UP_ComPort.BaudRate = 9600;
            this.VFD_UP_ComPort.DataBits = 8;
            // Parsing "One" yields StopBits.One, the same value assigned directly after the rate
            // change.
            this.VFD_UP_ComPort.StopBits = (System.IO.Ports.StopBits)Enum.Parse(typeof(System.IO.Ports.StopBits), "One");

            this.VFD_UP_ComPort.Parity = (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), "None");
            this.VFD_UP_ComPort.DtrEnable = true;
            this.VFD_UP_ComPort.RtsEnable = true;
            this.VFD_UP_ComPort.ReadBufferSize = 640;
            this.VFD_UP_ComPort.WriteBufferSize = 640;
            if (!this.VFD_UP_ComPort.IsOpen)
            {
                try
                {
                    this.VFD_UP_ComPort.PortName = this.comboBox1.Text;
                    this.VFD_UP_ComPort.Open();
                    // Probe: a single zero byte is written every 20 ms until anything comes back,
                    // up to 301 times, about 6 s plus write time.
                    this.tmpbuf = new byte[1];
                    this.tmpbuf[0] = 0;
                    do
                    {
                        this.VFD_UP_ComPort.Write(this.tmpbuf, 0, 1);
                        Thread.Sleep(20);
                        // Draining the whole reply keeps its bytes from being taken as the answer
                        // to the next frame, whose loop only checks BytesToRead > 0.
                        if (this.VFD_UP_ComPort.BytesToRead > 0)
                        {
                            byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                            int count;
                            int offset = 0;
                            while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                            {
                                offset += count;
                            }
                            break;
                        }
                        num++;
                    }
                    while (num <= 300);
                    // Only reachable with num at 301, meaning no poll saw input; a break exits
                    // with num at most 300.
                    if (num > 300)
                    {
                        num = 0;
                        MessageBox.Show("Drive does not response");
                        this.VFD_UP_ComPort.Close();
                        return;
                    }

                    // Fixed 13-byte frame, sent once the device has answered the probe. The reply
                    // is read and dropped; only its arrival is checked.
                    buffer[0] = 245;
                    buffer[1] = 223;
                    buffer[2] = 255;
                    buffer[3] = 15;
                    buffer[4] = 7;
                    buffer[5] = 0;
                    buffer[6] = 0;
                    buffer[7] = 0;
                    buffer[8] = 0;
                    buffer[9] = 0;
                    buffer[10] = 0;
                    buffer[11] = 0;
                    buffer[12] = 112;
                    this.VFD_UP_ComPort.Write(buffer, 0, 13);
                    num = 0;
                    do
                    {
                        // Polled every 10 ms here, so 301 polls wait about 3 s.
                        Thread.Sleep(10);
                        if (this.VFD_UP_ComPort.BytesToRead > 0)
                        {
                            byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                            int count;
                            int offset = 0;
                            while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                            {
                                offset += count;
                            }
                            break;
                        }
                        num++;
                    }
                    while (num <= 300);
                    if (num > 300)
                    {
                        num = 0;
                        MessageBox.Show("Drive does not response");
                        this.VFD_UP_ComPort.Close();
                        return;
                    }

                    // A single byte 179 is sent at 9600 baud and must be answered before the rate
                    // changes; the same byte is sent again after the change.
                    buffer[0] = 179;
                    this.VFD_UP_ComPort.Write(buffer, 0, 1);
                    num = 0;
                    do
                    {
                        Thread.Sleep(10);
                        if (this.VFD_UP_ComPort.BytesToRead > 0)
                        {
                            byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                            int count;
                            int offset = 0;
                            while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                            {
                                offset += count;
                            }
                            break;
                        }
                        num++;
                    }
                    while (num <= 300);
                    if (num > 300)
                    {
                        num = 0;
                        MessageBox.Show("Drive does not response");
                        this.VFD_UP_ComPort.Close();
                        return;
                    }
                    // The 100 ms pause comes between the answer and the rate change. SerialPort
                    // applies BaudRate to an open port at once, so the next Write already goes out
                    // at 0xe100 (57600) baud; data bits, parity and stop bits are set again to
                    // their values at open.
                    Thread.Sleep(100);
                    this.VFD_UP_ComPort.DtrEnable = true;
                    this.VFD_UP_ComPort.RtsEnable = true;
                    this.VFD_UP_ComPort.BaudRate = 0xe100;
                    this.VFD_UP_ComPort.DataBits = 8;
                    this.VFD_UP_ComPort.Parity = System.IO.Ports.Parity.None;
                    this.VFD_UP_ComPort.StopBits = System.IO.Ports.StopBits.One;
                    // Sending 179 at the new rate and waiting for an answer lets the run go on
                    // only if the device replies at 57600 baud.
                    buffer[0] = 179;
                    this.VFD_UP_ComPort.Write(buffer, 0, 1);
                    num = 0;
                    do
                    {
                        Thread.Sleep(10);
                        if (this.VFD_UP_ComPort.BytesToRead > 0)
                        {
                            byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                            int count;
                            int offset = 0;
                            while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                            {
                                offset += count;
                            }
                            break;
                        }
                        num++;
                    }
                    while (num <= 300);
                    if (num > 300)
                    {
                        num = 0;
                        MessageBox.Show("Drive does not response");
                        this.VFD_UP_ComPort.Close();
                        return;
                    }

                    // Fixed five-byte frame, sent at the new rate. As before, only the arrival of
                    // a reply is checked, and the flash stage starts after it.
                    buffer[0] = 80;
                    buffer[1] = 0x75;
                    buffer[2] = 0xa7;
                    buffer[3] = 0xd0;
                    buffer[4] = 0x70;
                    this.VFD_UP_ComPort.Write(buffer, 0, 5);
                    num = 0;
                    do
                    {
                        Thread.Sleep(10);
                        if (this.VFD_UP_ComPort.BytesToRead > 0)
                        {
                            byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                            int count;
                            int offset = 0;
                            while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                            {
                                offset += count;
                            }
                            break;
                        }
                        num++;
                    }
                    while (num <= 300);
                    if (num > 300)
                    {
                        num = 0;
                        MessageBox.Show("Drive does not response");
                        this.VFD_UP_ComPort.Close();
                        return;
                    }
                    // Reallocated to 512 bytes. Frames use indexes 0 to 259, so the rest stays
                    // zero and is never written.
                    this.tmpbuf = new byte[0x200];
                    this.label1.Text = "Flash Programming";
                    // Update repaints the label now, since the UI thread stays busy in this
                    // handler and would not repaint otherwise.
                    this.label1.Update();
                    // The bar runs from 1 to 512 with one step per acknowledged block; 511 steps
                    // reach the 512 maximum, and the last PerformStep of the 256 + 256 blocks adds
                    // nothing beyond it.
                    this.progressBar1.Minimum = 1;
                    this.progressBar1.Maximum = 0x200;
                    this.progressBar1.Step = 1;
                    this.progressBar1.Value = 1;
                    this.progressBar1.Update();
                    // Write frame, 260 bytes: byte 0 is 0x41, byte 1 the block number, byte 2 the
                    // fixed 14 or 15, bytes 3 to 258 the 256 image bytes, byte 259 the fixed 0x70.
                    // Bytes 0 and 2 are set once per loop; byte 1, the data and byte 259 are set
                    // per block.
                    this.tmpbuf[0] = 0x41;
                    this.tmpbuf[2] = 14;
                    for (int i = 0; i < 0x100; i++)
                    {
                        this.tmpbuf[1] = (byte)i;
                        // Block i comes from image offset i * 256; for i = 3 that is bytes 768 to
                        // 1023.
                        Array.Copy(this.data_buffer, i * 0x100, this.tmpbuf, 3, 0x100);
                        this.tmpbuf[0x103] = 0x70;
                        this.VFD_UP_ComPort.Write(this.tmpbuf, 0, 260);
                        num = 0;
                        do
                        {
                            // 150 ms per poll, so an unanswered block is given up after 301 polls,
                            // about 45 s. Each acknowledged block costs at least 150 ms, so one
                            // half of 256 blocks takes at least about 38 s.
                            Thread.Sleep(150);
                            if (this.VFD_UP_ComPort.BytesToRead > 0)
                            {
                                byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                                int count;
                                int offset = 0;
                                while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                                {
                                    offset += count;
                                }
                                // The bar advances only when a reply arrived, whatever its
                                // content.
                                this.progressBar1.PerformStep();
                                break;
                            }
                            num++;
                        }
                        while (num <= 300);
                        if (num > 300)
                        {
                            num = 0;
                            MessageBox.Show("Drive does not response");
                            this.VFD_UP_ComPort.Close();
                            return;
                        }
                    }
                    // Second half: same frame with byte 2 set to 15.
                    this.tmpbuf[0] = 0x41;
                    this.tmpbuf[2] = 15;
                    for (int j = 0; j < 0x100; j++)
                    {
                        this.tmpbuf[1] = (byte)j;
                        // Block j comes from image offset (j + 256) * 256; for j = 0 that is byte
                        // 65536, right after the first half.
                        Array.Copy(this.data_buffer, (j + 0x100) * 0x100, this.tmpbuf, 3, 0x100);
                        this.tmpbuf[0x103] = 0x70;
                        this.VFD_UP_ComPort.Write(this.tmpbuf, 0, 260);
                        num = 0;
                        do
                        {
                            Thread.Sleep(150);
                            if (this.VFD_UP_ComPort.BytesToRead > 0)
                            {
                                byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                                int count;
                                int offset = 0;
                                while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                                {
                                    offset += count;
                                }
                                this.progressBar1.PerformStep();
                                break;
                            }
                            num++;
                        }
                        while (num <= 300);
                        if (num > 300)
                        {
                            num = 0;
                            MessageBox.Show("Drive does not response");
                            this.VFD_UP_ComPort.Close();
                            return;
                        }
                    }
                    // Verification reuses the bar from 1 to 512 and reads the image back in the
                    // same two halves.
                    this.label1.Text = "Flash Verifying";
                    this.label1.Update();
                    this.progressBar1.Minimum = 1;
                    this.progressBar1.Maximum = 0x200;
                    this.progressBar1.Step = 1;
                    this.progressBar1.Value = 1;
                    this.progressBar1.Update();
                    // Read request of three bytes: 0xff, the block number, and 14 or 15, sent from
                    // the 13-byte buffer whose other bytes are not written.
                    buffer[0] = 0xff;
                    buffer[2] = 14;
                    for (int k = 0; k < 0x100; k++)
                    {
                        buffer[1] = (byte)k;
                        this.VFD_UP_ComPort.Write(buffer, 0, 3);
                        num = 0;
                        do
                        {
                            Thread.Sleep(150);
                            if (this.VFD_UP_ComPort.BytesToRead > 0)
                            {
                                byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                                int count;
                                int offset = 0;
                                while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                                {
                                    offset += count;
                                }
                                // Assumes the whole 256-byte block is in reply after one 150 ms
                                // wait. Fewer bytes make reply[n] throw
                                // IndexOutOfRangeException, which ends the run through the catch.
                                for (int n = 0; n < 0x100; n++)
                                {
                                    // Reply byte n is compared with image byte k*256 + n; for k =
                                    // 2 and n = 5 that is image byte 517. The first difference
                                    // stops the run.
                                    if (reply[n] != this.data_buffer[n + (k * 0x100)])
                                    {
                                        // Reported both on the console and in a dialog, then the
                                        // port is closed; the finally still re-enables the button.
                                        Console.WriteLine("Flash data not match");
                                        MessageBox.Show("Flash data not match");
                                        this.VFD_UP_ComPort.Close();
                                        return;
                                    }
                                }
                                this.progressBar1.PerformStep();
                                break;
                            }
                            num++;
                        }
                        while (num <= 300);
                        if (num > 300)
                        {
                            num = 0;
                            MessageBox.Show("Drive does not response");
                            this.VFD_UP_ComPort.Close();
                            return;
                        }
                    }
                    // Second half of the read-back, with byte 2 set to 15.
                    buffer[0] = 0xff;
                    buffer[2] = 15;
                    for (int m = 0; m < 0x100; m++)
                    {
                        buffer[1] = (byte)m;
                        this.VFD_UP_ComPort.Write(buffer, 0, 3);
                        num = 0;
                        do
                        {
                            Thread.Sleep(150);
                            if (this.VFD_UP_ComPort.BytesToRead > 0)
                            {
                                byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                                int count;
                                int offset = 0;
                                while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                                {
                                    offset += count;
                                }
                                for (int n = 0; n < 0x100; n++)
                                {
                                    // Block m of this half is checked against image offset (m +
                                    // 256) * 256 + n; for m = 1 and n = 0 that is 65792.
                                    if (reply[n] != this.data_buffer[n + ((m + 0x100) * 0x100)])
                                    {
                                        Console.WriteLine("Flash data not match");
                                        MessageBox.Show("Flash data not match");
                                        this.VFD_UP_ComPort.Close();
                                        return;
                                    }
                                }
                                this.progressBar1.PerformStep();
                                break;
                            }
                            num++;
                        }
                        while (num <= 300);
                        if (num > 300)
                        {
                            num = 0;
                            MessageBox.Show("Drive does not response");
                            this.VFD_UP_ComPort.Close();
                            return;
                        }
                    }
                    // Reached only after all 512 blocks were written and all 512 read-backs
                    // matched.
                    DialogResult result = MessageBox.Show("Drive Firmware upgrade complete", "Firmware Upgrade", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    if (result == DialogResult.OK)
                    {
                        this.VFD_UP_ComPort.Close();
                        // The port is closed before the form; closing the main form ends
                        // Application.Run and so the program.
                        GC.Collect();
                        base.Close();
                    }
                }
                catch (Exception exception)
                {
                    // Any exception in the run ends up here: an empty, unknown or busy port name
                    // at Open, a failed read or write, Array.Copy on an image shorter than 131072
                    // bytes, or a short read-back reply. The port is closed so a later click can
                    // open it again.
                    MessageBox.Show("Com Port Fail" + Environment.NewLine + exception.Message, "COM ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    this.VFD_UP_ComPort.Close();
                }
                finally
                {
                    // Runs after every path through the try, including the returns on timeout and
                    // mismatch.
                    this.button1.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Repeats the upgrade's handshake: probe, 13-byte frame, byte 179 at 9600 and again at
        /// 0xe100 baud, then the five-byte frame. It reports success without writing or reading
        /// flash. The designer creates button2 with Visible and Enabled set to false.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            int num = 0;
            byte[] buffer = new byte[13];
            // Disabled during the test and re-enabled in the finally, as button1 is in the
            // upgrade.
            this.button2.Enabled = false;
            this.VFD_UP_ComPort.BaudRate = 9600;
            this.VFD_UP_ComPort.DataBits = 8;
            this.VFD_UP_ComPort.StopBits = (System.IO.Ports.StopBits)Enum.Parse(typeof(System.IO.Ports.StopBits), "One");

            this.VFD_UP_ComPort.Parity = (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), "None");
            this.VFD_UP_ComPort.DtrEnable = true;
            this.VFD_UP_ComPort.RtsEnable = true;
            this.VFD_UP_ComPort.ReadBufferSize = 640;
            this.VFD_UP_ComPort.WriteBufferSize = 640;
            if (!this.VFD_UP_ComPort.IsOpen)
            {
                try
                {
                    this.VFD_UP_ComPort.PortName = this.comboBox1.Text;
                    this.VFD_UP_ComPort.Open();
                    this.tmpbuf = new byte[1];
                    this.tmpbuf[0] = 0;
                    do
                    {
                        this.VFD_UP_ComPort.Write(this.tmpbuf, 0, 1);
                        Thread.Sleep(20);
                        if (this.VFD_UP_ComPort.BytesToRead > 0)
                        {
                            byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                            int count;
                            int offset = 0;
                            while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                            {
                                offset += count;
                            }
                            break;
                        }
                        num++;
                    }
                    while (num <= 300);
                    if (num > 300)
                    {
                        num = 0;
                        MessageBox.Show("Drive does not response");
                        this.VFD_UP_ComPort.Close();
                        return;
                    }
                    buffer[0] = 245;
                    buffer[1] = 223;
                    buffer[2] = 255;
                    buffer[3] = 15;
                    buffer[4] = 7;
                    buffer[5] = 0;
                    buffer[6] = 0;
                    buffer[7] = 0;
                    buffer[8] = 0;
                    buffer[9] = 0;
                    buffer[10] = 0;
                    buffer[11] = 0;
                    buffer[12] = 112;
                    this.VFD_UP_ComPort.Write(buffer, 0, 13);
                    num = 0;
                    do
                    {
                        Thread.Sleep(10);
                        if (this.VFD_UP_ComPort.BytesToRead > 0)
                        {
                            byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                            int count;
                            int offset = 0;
                            while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                            {
                                offset += count;
                            }
                            break;
                        }
                        num++;
                    }
                    while (num <= 300);
                    if (num > 300)
                    {
                        num = 0;
                        MessageBox.Show("Drive does not response");
                        this.VFD_UP_ComPort.Close();
                        return;
                    }

                    buffer[0] = 179;
                    this.VFD_UP_ComPort.Write(buffer, 0, 1);
                    num = 0;
                    do
                    {
                        Thread.Sleep(10);
                        if (this.VFD_UP_ComPort.BytesToRead > 0)
                        {
                            byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                            int count;
                            int offset = 0;
                            while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                            {
                                offset += count;
                            }
                            break;
                        }
                        num++;
                    }
                    while (num <= 300);
                    if (num > 300)
                    {
                        num = 0;
                        MessageBox.Show("Drive does not response");
                        this.VFD_UP_ComPort.Close();
                        return;
                    }
                    Thread.Sleep(100);
                    this.VFD_UP_ComPort.DtrEnable = true;
                    this.VFD_UP_ComPort.RtsEnable = true;
                    // After this switch the port runs at 0xe100 baud; it is closed on every exit,
                    // and the next click sets 9600 again before opening.
                    this.VFD_UP_ComPort.BaudRate = 0xe100;
                    this.VFD_UP_ComPort.DataBits = 8;
                    this.VFD_UP_ComPort.Parity = System.IO.Ports.Parity.None;
                    this.VFD_UP_ComPort.StopBits = System.IO.Ports.StopBits.One;
                    buffer[0] = 179;
                    this.VFD_UP_ComPort.Write(buffer, 0, 1);
                    num = 0;
                    do
                    {
                        Thread.Sleep(10);
                        if (this.VFD_UP_ComPort.BytesToRead > 0)
                        {
                            byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                            int count;
                            int offset = 0;
                            while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                            {
                                offset += count;
                            }
                            break;
                        }
                        num++;
                    }
                    while (num <= 300);
                    if (num > 300)
                    {
                        num = 0;
                        MessageBox.Show("Drive does not response");
                        this.VFD_UP_ComPort.Close();
                        return;
                    }

                    buffer[0] = 80;
                    buffer[1] = 0x75;
                    buffer[2] = 0xa7;
                    buffer[3] = 0xd0;
                    buffer[4] = 0x70;
                    this.VFD_UP_ComPort.Write(buffer, 0, 5);
                    num = 0;
                    do
                    {
                        Thread.Sleep(10);
                        if (this.VFD_UP_ComPort.BytesToRead > 0)
                        {
                            byte[] reply = new byte[this.VFD_UP_ComPort.BytesToRead];
                            int count;
                            int offset = 0;
                            while (offset < reply.Length && (count = this.VFD_UP_ComPort.Read(reply, offset, reply.Length - offset)) > 0)
                            {
                                offset += count;
                            }
                            break;
                        }
                        num++;
                    }
                    while (num <= 300);
                    if (num > 300)
                    {
                        num = 0;
                        MessageBox.Show("Drive does not response");
                        this.VFD_UP_ComPort.Close();
                        return;
                    }
                    // Success means each of the five writes got some reply within its 301 polls;
                    // reply contents are not checked.
                    DialogResult result = MessageBox.Show("Communication Test Successfully", "COM Test", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    if (result == DialogResult.OK)
                    {
                        this.VFD_UP_ComPort.Close();
                        GC.Collect();
                        base.Close();
                    }
                }
                catch (Exception exception)
                {
                    // Same handling as the upgrade: any exception is shown with its message and
                    // the port is closed.
                    MessageBox.Show("Com Port Fail" + Environment.NewLine + exception.Message, "COM ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    this.VFD_UP_ComPort.Close();
                }
                finally
                {
                    this.button2.Enabled = true;
                }
            }
        }
    }
}
