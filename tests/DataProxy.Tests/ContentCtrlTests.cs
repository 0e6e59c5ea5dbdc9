/*
 * Round-trips the working folder through ContentCtrl.SaveContent and OpenContent, then checks the
 * returned flags, the messages and the files on disk. Each test resets the shared working folder,
 * writes a calendar event, a root Attachments file and an image, and saves into a new folder from
 * Host.NewDir. The Steps passed after each call are the dialog answers the test supplies, in the
 * order it expects the dialogs.
 */
using DirectoriesManager;
using Localization.Properties;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DataProxy.Tests
{
    public class ContentCtrlTests
    {
        private static FileInfo NewPack()
        {
            return new FileInfo(Path.Combine(Host.NewDir(), "work.pack"));
        }

        private static void MakeWorkingData()
        {
            DirManager.Instance.Reset();
            Host.Put(Host.Work.FullName, "eCalendar/day.ics", "event");
            Host.Put(Host.Work.FullName, "Attachments/room.jpg", "room");
            // Attachments at the root is the internal dependency of eCalendar, so an open is
            // expected to copy it into eCalendar as well.
            Host.Put(Host.Work.FullName, "Image/photo.jpg", "jpeg");
        }

        [Fact]
        public void OpenRestoresTypesDependenciesAndLegacyFolders()
        {
            MakeWorkingData();
            // Calendar is the legacy name of eCalendar; after the open, its file is expected
            // inside eCalendar.
            Host.Put(Host.Work.FullName, "Calendar/old.vcs", "old event");
            var pack = NewPack();
            Assert.True(Host.Run(() => ContentCtrl.SaveContent(pack)));
            DirManager.Instance.Reset();
            // A file written after the save must be gone after the open, which proves that the
            // open replaces the working data.
            Host.Put(Host.Work.FullName, "Text/stray.txt", "stray");

            // These start as the opposite of the expected results, so the asserts show that
            // OpenContent wrote them.
            bool encrypted = true, readOnly = true;
            string errMsg = null;
            Assert.True(Host.Run(() => ContentCtrl.OpenContent(pack, out encrypted, out readOnly, out errMsg)));

            Assert.False(encrypted);
            Assert.False(readOnly);
            // A successful open reports an empty message, not null.
            Assert.Equal(string.Empty, errMsg);
            Assert.Equal("event", File.ReadAllText(Host.WorkFile("eCalendar", "day.ics")));
            Assert.Equal("old event", File.ReadAllText(Host.WorkFile("eCalendar", "old.vcs")));
            Assert.Equal("jpeg", File.ReadAllText(Host.WorkFile("Image", "photo.jpg")));
            Assert.Equal("room", File.ReadAllText(Host.WorkFile("Attachments", "room.jpg")));
            Assert.Equal("room", File.ReadAllText(Host.WorkFile("eCalendar", "Attachments", "room.jpg")));
            Assert.False(File.Exists(Host.WorkFile("Text", "stray.txt")));
        }

        [Fact]
        public void ProtectedPackOpensWithItsPassword()
        {
            MakeWorkingData();
            var pack = NewPack();
            // A snapshot of the temp folder lets the check below look only at files that appeared
            // during the save.
            var tempFiles = Directory.GetFiles(Path.GetTempPath());
            Assert.True(Host.Run(() => ContentCtrl.SaveContent(pack, true, true, true), Step.Password("secret")));
            // The plain copy the save encrypts from is not left behind.
            Assert.DoesNotContain(Directory.GetFiles(Path.GetTempPath()).Except(tempFiles),
                                  file => File.Exists(file) && File.ReadAllText(file).Contains("photo.jpg"));
            DirManager.Instance.Reset();

            bool encrypted = false, readOnly = false;
            string errMsg = null;
            Assert.True(Host.Run(() => ContentCtrl.OpenContent(pack, out encrypted, out readOnly, out errMsg), Step.Password("secret")));

            // With all three save flags true, the reopened pack reports itself as both encrypted
            // and read-only.
            Assert.True(encrypted);
            Assert.True(readOnly);
            Assert.Equal("event", File.ReadAllText(Host.WorkFile("eCalendar", "day.ics")));
            Assert.Equal("jpeg", File.ReadAllText(Host.WorkFile("Image", "photo.jpg")));
        }

        [Fact]
        public void SavePasswordMustMatchAndNotBeEmptyAndCancelWritesNothing()
        {
            MakeWorkingData();
            var pack = NewPack();
            // Both steps answer a message box and keep its text in Seen for the asserts below.
            Step mismatch = Step.Message(DialogResult.OK), empty = Step.Message(DialogResult.OK);

            // The steps give two different passwords, then an empty one, each expected to draw its
            // own message, then Cancel; the save must fail without writing the pack.
            Assert.False(Host.Run(() => ContentCtrl.SaveContent(pack, true, false, true),
                                  Step.Password("one", "two"), mismatch, Step.Password(""), empty,
                                  Step.Click<PasswordAsker>("buttonCancel")));

            Assert.Equal(Resources.g_strPasswordDoesntMatchTryAgain, mismatch.Seen);
            Assert.Equal(Resources.g_strPasswordIsEmpty, empty.Seen);
            Assert.False(File.Exists(pack.FullName));
        }

        [Fact]
        public void WrongPasswordWithRefusedRecoveryKeysFailsTheOpen()
        {
            MakeWorkingData();
            var pack = NewPack();
            Assert.True(Host.Run(() => ContentCtrl.SaveContent(pack, true, false, true), Step.Password("secret")));
            string publicKey = null;
            var askKey = new Step
            {
                Matches = form => form is InvalidPasswordForm,
                Act = form =>
                {
                    // The key shown to the user is kept so its form can be checked below.
                    publicKey = form.Controls.Find("textPublicKey", true)[0].Text;
                    Step.Press(form, "btnForgotPassword");
                    // The test expects the form to appear again after this string, and notHex then
                    // answers it.
                    form.Controls.Find("m_ReturnedStringTextBox", true)[0].Text = "0123456789abcdef";
                    Step.Press(form, "btnTryToOpen");
                }
            };
            var notHex = new Step
            {
                Matches = form => form is InvalidPasswordForm,
                Act = form =>
                {
                    Step.Press(form, "btnForgotPassword");
                    form.Controls.Find("m_ReturnedStringTextBox", true)[0].Text = "zz";
                    Step.Press(form, "btnTryToOpen");
                }
            };
            // This message is expected after the non-hex string, just before the final Cancel.
            Step refused = Step.Message(DialogResult.OK);

            bool encrypted, readOnly;
            string errMsg = null;
            Assert.False(Host.Run(() => ContentCtrl.OpenContent(pack, out encrypted, out readOnly, out errMsg),
                                  Step.Password("wrong"), askKey, notHex, refused, Step.Click<InvalidPasswordForm>("btnCancel2")));

            // Twelve uppercase hex digits, the dash-free form that BytesArrayToString gives for
            // six bytes.
            Assert.Matches("^[0-9A-F]{12}$", publicKey);
            Assert.Equal(Resources.g_strInvalidStringEntered, refused.Seen);
            Assert.Equal(Resources.g_strInvalidPassword, errMsg);
            // A failed open leaves the existing working data in place.
            Assert.True(File.Exists(Host.WorkFile("eCalendar", "day.ics")));
        }

        [Fact]
        public void OpenRefusesFilesThatAreNotIntactPacks()
        {
            MakeWorkingData();
            var pack = NewPack();
            Assert.True(Host.Run(() => ContentCtrl.SaveContent(pack)));
            byte[] bytes = File.ReadAllBytes(pack.FullName);
            // Flipping every bit of the last byte damages a real pack; the test expects this to be
            // reported as corrupted, which is a different message from the one for a file that was
            // never a pack.
            bytes[bytes.Length - 1] ^= 0xFF;
            File.WriteAllBytes(pack.FullName, bytes);
            var notPack = new FileInfo(Host.Put(Host.NewDir(), "note.txt", "just some text here"));

            bool encrypted, readOnly;
            string corrupted = null, notPackMsg = null;
            Assert.False(Host.Run(() => ContentCtrl.OpenContent(pack, out encrypted, out readOnly, out corrupted)));
            Assert.False(Host.Run(() => ContentCtrl.OpenContent(notPack, out encrypted, out readOnly, out notPackMsg)));

            Assert.Equal(Resources.g_strFileIsCorrupted, corrupted);
            Assert.Equal(Resources.g_strGivenFileNotCPack, notPackMsg);
            Assert.True(File.Exists(Host.WorkFile("eCalendar", "day.ics")));
        }

        [Fact]
        public void SaveIntoMissingFolderFails()
        {
            MakeWorkingData();
            // The parent folder does not exist; both overloads must fail instead of making it.
            var pack = new FileInfo(Path.Combine(Host.NewDir(), "missing", "work.pack"));

            Assert.False(Host.Run(() => ContentCtrl.SaveContent(pack)));
            Assert.False(Host.Run(() => ContentCtrl.SaveContent(pack, false, false, true)));
        }
    }
}
