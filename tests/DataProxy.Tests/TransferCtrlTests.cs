/*
 * Tests TransferCtrl.Transfer, which takes file paths and returns the types it imported into the
 * working folder. Each test resets DirManager first and runs the transfer through Host.Run, so an
 * overwrite question can be answered by a Step. ForensicMode is put back in finally because
 * Settings.Default is shared across tests.
 */
using ContentManager.Configuration;
using ContentManager.Configuration.Properties;
using DirectoriesManager;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DataProxy.Tests
{
    public class TransferCtrlTests
    {
        [Fact]
        public void TransferSortsFilesIntoTheirTypeFolders()
        {
            DirManager.Instance.Reset();
            string src = Host.NewDir();
            // The Attachments folder sits beside the listed files without being listed itself. The
            // test expects it copied under eCalendar.
            Host.Put(src, "Attachments/room.jpg", "room");
            var files = new[]
            {
                Host.Put(src, "note.txt", "note"), Host.Put(src, "a.jpg", "a"), Host.Put(src, "b.JPG", "b"),
                Host.Put(src, "song.mp3", "mp3"), Host.Put(src, "day.ics", "event"), Host.Put(src, "more.vcs", "more"),
                Host.Put(src, "letter.doc", "doc")
            };

            var types = Host.Run(() => TransferCtrl.Transfer(files, true, true));

            // Two Image files give a single Image entry, and letter.doc adds nothing, so seven
            // files yield four types.
            Assert.Equal(new[] { GlobalTypes.eType.eCalendar, GlobalTypes.eType.Text, GlobalTypes.eType.Image, GlobalTypes.eType.Audio },
                         types.OrderBy(type => type).ToArray());
            Assert.Equal(new[] { "a.jpg", "b.JPG" }, Directory.GetFiles(Host.WorkFile("Image")).Select(Path.GetFileName).OrderBy(name => name).ToArray());
            // Only day.ics is expected in eCalendar, so more.vcs must not land there.
            Assert.Equal(new[] { "day.ics" }, Directory.GetFiles(Host.WorkFile("eCalendar")).Select(Path.GetFileName).ToArray());
            Assert.Equal("room", File.ReadAllText(Host.WorkFile("eCalendar", "Attachments", "room.jpg")));
            Assert.False(Host.Work.GetFiles("letter.doc", SearchOption.AllDirectories).Any());
            // A null file list gives an empty result rather than an exception.
            Assert.Empty(Host.Run(() => TransferCtrl.Transfer(null, false, false)));
        }

        [Fact]
        public void DataTypeIsRefusedIntoANonEmptyFolder()
        {
            DirManager.Instance.Reset();
            // Because eMisc already holds old.dat, the .dat import is refused. No type is returned
            // and no dialog is expected.
            Host.Put(Host.Work.FullName, "eMisc/old.dat", "old");
            var files = new[] { Host.Put(Host.NewDir(), "new.dat", "new") };

            Assert.Empty(Host.Run(() => TransferCtrl.Transfer(files, false, false)));
            Assert.False(File.Exists(Host.WorkFile("eMisc", "new.dat")));
        }

        [Fact]
        public void OverwriteAnsweredNoLeavesTheFileAndItsType()
        {
            DirManager.Instance.Reset();
            Host.Put(Host.Work.FullName, "Image/photo.jpg", "old");
            string src = Host.NewDir();
            var files = new[] { Host.Put(src, "photo.jpg", "new"), Host.Put(src, "note.txt", "note") };
            // Answers No to the overwrite question. Its text must contain the full target path.
            Step question = Step.Message(DialogResult.No);

            var types = Host.Run(() => TransferCtrl.Transfer(files, true, false), question);

            // The refused image drops Image from the result, so only Text remains.
            Assert.Equal(new[] { GlobalTypes.eType.Text }, types.ToArray());
            Assert.Contains(Host.WorkFile("Image", "photo.jpg"), question.Seen);
            Assert.Equal("old", File.ReadAllText(Host.WorkFile("Image", "photo.jpg")));
        }

        [Fact]
        public void ForensicModeBringsAuxiliaryFoldersReadOnly()
        {
            DirManager.Instance.Reset();
            string src = Host.NewDir();
            Host.Put(src, "Attachments/room.jpg", "room");
            var files = new[] { Host.Put(src, "day.ics", "event") };
            Settings.Default.ForensicMode = true;
            try
            {
                Host.Run(() => TransferCtrl.Transfer(files, false, false));
            }
            finally
            {
                Settings.Default.ForensicMode = false;
            }

            // In forensic mode only the auxiliary Attachments folder, placed at the working root
            // here, is expected read-only. The imported day.ics stays writable.
            Assert.True(new FileInfo(Host.WorkFile("Attachments", "room.jpg")).IsReadOnly);
            Assert.False(new FileInfo(Host.WorkFile("eCalendar", "day.ics")).IsReadOnly);
        }
    }
}
