using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using M16CFlasher;
using Xunit;

namespace GS3_v1040_v1045.Tests
{
    public class Form1Tests
    {
        static Form1Tests()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }

        /// <summary>
        /// socat joins a pseudo-terminal at port to the peer command's stdin and stdout. A link
        /// left by an earlier, killed socat is removed first.
        /// </summary>
        private static Process StartLine(string port, string peer)
        {
            File.Delete(port);
            Process socat = Process.Start(new ProcessStartInfo("socat", "PTY,link=" + port + ",raw,echo=0 EXEC:\"" + peer + "\"") { UseShellExecute = false });
            for (int i = 0; i < 100 && !File.Exists(port); i++)
            {
                Thread.Sleep(50);
            }
            return socat;
        }

        /// <summary>
        /// Types the port into the port box, clicks the button, answers the message box it shows
        /// with OK and returns that box's caption.
        /// </summary>
        private static string Click(Form1 form, string button, string port)
        {
            form.Show();
            form.Controls["comboBox1"].Text = port;
            string caption = null;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                if (box != null)
                {
                    timer.Stop();
                    caption = box.Text;
                    box.DialogResult = DialogResult.OK;
                }
            };
            timer.Start();
            ((Button)form.Controls[button]).PerformClick();
            timer.Stop();
            return caption;
        }

        private static string CommunicationTest(string port)
        {
            using (var form = new Form1())
            {
                form.Controls["button2"].Visible = true;
                form.Controls["button2"].Enabled = true;
                string caption = Click(form, "button2", port);
                Assert.Equal(caption == "COM Test", form.IsDisposed);
                return caption;
            }
        }

        /// <summary>
        /// The drive stand-in. With "slow" it answers the wake-up probe after some 50 polls and each
        /// handshake frame after some 100, about 450 in all, each step within its own 301.
        /// </summary>
        private static string DrivePeer(string options)
        {
            return "mono " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drive.exe") + " " + options;
        }

        /// <summary>
        /// Runs job with the path of a line whose other end is peer, then ends the line.
        /// </summary>
        private static string OnLine(string peer, Func<string, string> job)
        {
            string port = Path.Combine(Path.GetTempPath(), "gs3-test-line");
            using (Process line = StartLine(port, peer))
            {
                try
                {
                    return job(port);
                }
                finally
                {
                    line.Kill();
                }
            }
        }

        /// <summary>
        /// Clicks Burn on a line to the drive stand-in started with options, and returns the caption
        /// of the last message box. What the run writes to the console goes to console.
        /// </summary>
        private static string Burn(Form1 form, string options, StringWriter console)
        {
            TextWriter stdout = Console.Out;
            try
            {
                Console.SetOut(console);
                return OnLine(DrivePeer(options), port => Click(form, "button1", port));
            }
            finally
            {
                Console.SetOut(stdout);
            }
        }

        [Fact]
        public void CommunicationTestWithTheDriveSucceeds()
        {
            Assert.Equal("COM Test", OnLine(DrivePeer("slow"), CommunicationTest));
        }

        [Fact]
        public void CommunicationTestWithASilentPeerReportsNoResponse()
        {
            Assert.Equal("", OnLine("sleep 60", CommunicationTest));
        }

        [Theory]
        [InlineData("/tmp/gs3-test-no-such-port")]
        [InlineData("")]
        public void CommunicationTestOnAMissingPortReportsComPortFail(string port)
        {
            Assert.Equal("COM ERROR", CommunicationTest(port));
        }

        [Fact]
        public void BurnWritesAndVerifiesTheImage()
        {
            var console = new StringWriter();
            using (var form = new Form1())
            {
                Assert.Equal("Firmware Upgrade", Burn(form, "slow", console));
                Assert.True(form.IsDisposed);
            }
            Assert.DoesNotContain("Flash data not match", console.ToString());
        }

        [Fact]
        public void BurnOnADriveThatStoresNothingStopsAtTheFirstMismatch()
        {
            var console = new StringWriter();
            using (var form = new Form1())
            {
                Assert.Equal("", Burn(form, "locked", console));
                Assert.False(form.IsDisposed);
            }
            Assert.Equal("Flash data not match" + Environment.NewLine, console.ToString());
        }
    }
}
