/*
 * Tests UmeTrasfer read and write sessions against a device folder. MakeDevice points
 * LINK_DEVICE_DIR at a temp folder holding contacts.db of a chosen size and seeds the working data
 * with eCalendar and Attachments. Each session runs through Host.Run. The Progress step acts on
 * SimpleTransferForm once it names a current file, either to read its fields or to stop the
 * session, and the other tests answer message boxes with Step.Message.
 */
using ContentManager.Configuration;
using DirectoriesManager;
using Localization.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace DataProxy.Tests
{
    public class UmeTrasferTests
    {
        /// <summary>
        /// Points the device link at a new folder holding a file of the given size; the working
        /// data gets a calendar folder whose attachments a successful session links.
        /// </summary>
        private static void MakeDevice(int kiloBytes)
        {
            DirManager.Instance.Reset();
            Host.Put(Host.Work.FullName, "eCalendar/day.ics", "event");
            Host.Put(Host.Work.FullName, "Attachments/room.jpg", "room");
            string device = Host.NewDir();
            // The file is zero-filled and kiloBytes * 1024 bytes long. For example, 2048 gives
            // 2097152 bytes, which the dialog must show as 2048KB.
            File.WriteAllBytes(Path.Combine(device, "contacts.db"), new byte[kiloBytes * 1024]);
            // Environment variables are process-wide, so every test sets this one again rather
            // than relying on a previous value.
            Environment.SetEnvironmentVariable("LINK_DEVICE_DIR", device);
        }

        private static string Shown(Form form, string control)
        {
            return form.Controls.Find(control, true)[0].Text;
        }

        /// <summary>
        /// The progress dialog once it shows a file in progress.
        /// </summary>
        private static Step Progress(Action<Form> act)
        {
            // Waiting for a non-empty current file makes the step act during the transfer, not on
            // the dialog's first, empty state.
            return new Step { Matches = form => form is SimpleTransferForm && Shown(form, "m_CurrentFileTextBox") != string.Empty, Act = act };
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SessionShowsProgressAndLinksFolders(bool write)
        {
            MakeDevice(2048);
            string operation = null, file = null, size = null;
            bool backUpPicture = false, restorePicture = false;
            var watch = Progress(form =>
            {
                operation = Shown(form, "lblOpName");
                file = Shown(form, "m_CurrentFileTextBox");
                size = Shown(form, "m_TransferSizeTextBox");
                backUpPicture = form.Controls.Find("m_BackUpPictureBox", true)[0].Visible;
                restorePicture = form.Controls.Find("m_RestorePictureBox", true)[0].Visible;
            });

            // The transfer is disposed only after Host.Run returns, so the session runs to its end
            // first.
            using (var transfer = new UmeTrasfer())
                Assert.True(Host.Run(() => write ? transfer.Write("Writing", null) : transfer.Read("Reading", null), watch));

            Assert.Equal(write ? "Writing" : "Reading", operation);
            Assert.Equal("contacts.db", file);
            Assert.Equal("2048KB", size);
            // A read shows only the backup picture and a write only the restore picture.
            Assert.Equal(!write, backUpPicture);
            Assert.Equal(write, restorePicture);
            // A successful session links the Attachments folder under eCalendar.
            Assert.True(File.Exists(Host.WorkFile("eCalendar", "Attachments", "room.jpg")));
        }

        [Fact]
        public void SessionWithoutDeviceFails()
        {
            MakeDevice(1);
            // Clearing the variable leaves no device folder, so the session must fail with the
            // connection message.
            Environment.SetEnvironmentVariable("LINK_DEVICE_DIR", null);
            Step failed = Step.Message(DialogResult.OK);

            using (var transfer = new UmeTrasfer())
                Assert.False(Host.Run(() => transfer.Read("Reading", null), failed));

            Assert.Equal(string.Format(Resources.g_strConnectionFailed, AppConfig.DeviceName), failed.Seen);
            // A failed session must leave Attachments unlinked under eCalendar.
            Assert.False(Directory.Exists(Host.WorkFile("eCalendar", "Attachments")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AbortOrDisposeStopsTheSession(bool dispose)
        {
            // Uses a larger file than the other tests. Both Abort and Dispose, called from the
            // progress dialog mid-file, must make Read return false.
            MakeDevice(4096);
            var transfer = new UmeTrasfer();

            Assert.False(Host.Run(() => transfer.Read("Reading", null), Progress(form =>
            {
                if (dispose)
                    transfer.Dispose();
                else
                    transfer.Abort();
            })));
        }

        [Fact]
        public void ActiveSyncIsClosedOnlyWhenTheUserAgrees()
        {
            MakeDevice(1);
            // Runs a process named wcescomm, copied from /bin/sleep and lasting 60 seconds, so
            // that the session raises its ActiveSync question.
            string program = Path.Combine(Host.NewDir(), "wcescomm");
            File.Copy("/bin/sleep", program);
            using (var activeSync = Process.Start(program, "60"))
            {
                try
                {
                    // Answering No makes Read return false and leaves the process running.
                    Step question = Step.Message(DialogResult.No);
                    using (var transfer = new UmeTrasfer())
                        Assert.False(Host.Run(() => transfer.Read("Reading", null), question));
                    Assert.Equal(string.Format(Resources.g_strActiveSyncInterference, AppConfig.DeviceName), question.Seen);
                    Assert.False(activeSync.HasExited);

                    // Answering Yes lets the session succeed, and the process is expected to end
                    // within five seconds.
                    using (var transfer = new UmeTrasfer())
                        Assert.True(Host.Run(() => transfer.Read("Reading", null), Step.Message(DialogResult.Yes)));
                    Assert.True(activeSync.WaitForExit(5000));
                }
                finally
                {
                    // Kills the process if an assertion failed before it ended, so it does not
                    // outlive the test.
                    if (!activeSync.HasExited)
                        activeSync.Kill();
                }
            }
        }
    }
}
