/*
 * Tests ExtractionCtrl's backup save, folder validation and restore. Each call that can open a
 * dialog goes through Host.Run, so it runs on a UI thread and a Step answers any message box.
 * MakeWorkingData fills a freshly reset working folder for the save tests, which then read the
 * written Backup folder. MakeBackup builds a backup folder for the restore tests, which then read
 * the working folder.
 */
using ContentManager.Configuration;
using ContentManager.Configuration.Properties;
using DirectoriesManager;
using Localization.Properties;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace DataProxy.Tests
{
    public class ExtractionCtrlTests
    {
        /// <summary>
        /// Builds one layout per copy strategy the save test expects. Html, Images and Report2 are
        /// kept as folders, while Text, Image and FlashHtml hold single files that get renamed.
        /// </summary>
        private static void MakeWorkingData()
        {
            DirManager.Instance.Reset();
            string work = Host.Work.FullName;
            Host.Put(work, "Html/index.htm", "page");
            Host.Put(work, "Html/parts/menu.htm", "menu");
            Host.Put(work, "Text/note.txt", "note");
            Host.Put(work, "Image/photo.jpg", "jpeg");
            Host.Put(work, "FlashHtml/movie.swf", "swf");
            Host.Put(work, "Images/logo.jpg", "logo");
            // The link uses lower-case images/logo.png. The save test expects it rewritten to
            // Report2/logo.png once report.html sits at the backup root beside the Report2 folder.
            Host.Put(work, "Report2/report.html", "<img src=\"images/logo.png\">");
            Host.Put(work, "Report2/logo.png", "png");
        }

        [Fact]
        public void BackupCopiesEachTypeByItsStrategy()
        {
            MakeWorkingData();
            string dir = Host.NewDir();

            Assert.True(Host.Run(() => ExtractionCtrl.ExtractionSave(new DirectoryInfo(dir))));

            string backup = Path.Combine(dir, "Backup");
            Assert.Equal("menu", File.ReadAllText(Path.Combine(backup, "Html", "parts", "menu.htm")));
            // A single-file type is saved under the backup folder's own name plus the file's
            // extension, so note.txt becomes Backup.txt and photo.jpg becomes Backup.jpg.
            Assert.Equal("note", File.ReadAllText(Path.Combine(backup, "Backup.txt")));
            Assert.Equal("jpeg", File.ReadAllText(Path.Combine(backup, "Backup.jpg")));
            Assert.Equal("swf", File.ReadAllText(Path.Combine(backup, "Backup.swf")));
            Assert.Equal("logo", File.ReadAllText(Path.Combine(backup, "Images", "logo.jpg")));
            Assert.Equal("png", File.ReadAllText(Path.Combine(backup, "Report2", "logo.png")));
            // report.html moves up to the backup root, so its relative image link must now pass
            // through Report2.
            Assert.Equal("<img src=\"Report2/logo.png\">", File.ReadAllText(Path.Combine(backup, "report.html")));
        }

        [Fact]
        public void BackupSkipsAvoidedTypesAndNeedsAnExistingFolder()
        {
            MakeWorkingData();
            string dir = Host.NewDir();
            // With Backup already present, the save must choose Backup(1), and the renamed single
            // files take that name too.
            Directory.CreateDirectory(Path.Combine(dir, "Backup"));

            // Image is passed as an avoided type, so no Backup(1).jpg may appear, while the Text
            // file is still saved.
            Assert.True(Host.Run(() => ExtractionCtrl.ExtractionSave(new DirectoryInfo(dir), new[] { GlobalTypes.eType.Image })));
            // A target folder that does not exist makes the save return false instead of creating
            // it.
            Assert.False(Host.Run(() => ExtractionCtrl.ExtractionSave(new DirectoryInfo(Path.Combine(dir, "missing")))));

            string backup = Path.Combine(dir, "Backup(1)");
            Assert.True(File.Exists(Path.Combine(backup, "Backup(1).txt")));
            Assert.False(File.Exists(Path.Combine(backup, "Backup(1).jpg")));
        }

        [Fact]
        public void ValidateAcceptsOnlyFoldersWithSupportedContent()
        {
            // Answers the one message box expected, from the empty-folder check below, and records
            // its text in Seen.
            Step empty = Step.Message(DialogResult.OK);
            string configOnly = Host.NewDir();
            Host.Put(configOnly, "device.cfg", "config");

            Assert.True(ExtractionCtrl.ValidateBackupDir(Path.GetDirectoryName(Host.Put(Host.NewDir(), "day.ics", "event"))));
            // The photo's folder is taken two levels up, so the checked folder holds only an Image
            // subfolder with a .jpg in it.
            Assert.True(ExtractionCtrl.ValidateBackupDir(Path.GetDirectoryName(Path.GetDirectoryName(Host.Put(Host.NewDir(), "Image/photo.jpg", "jpeg")))));
            // An Image subfolder holding a .doc is rejected, so the folder name alone does not
            // make a backup valid.
            Assert.False(ExtractionCtrl.ValidateBackupDir(Path.GetDirectoryName(Host.Put(Host.NewDir(), "Image/notes.doc", "doc"))));
            Assert.False(ExtractionCtrl.ValidateBackupDir(configOnly));
            // Settings.Default is shared by every test, so ForensicMode is switched back in
            // finally. With it on, a folder holding only device.cfg is accepted.
            Settings.Default.ForensicMode = true;
            try
            {
                Assert.True(ExtractionCtrl.ValidateBackupDir(configOnly));
            }
            finally
            {
                Settings.Default.ForensicMode = false;
            }
            Assert.False(Host.Run(() => ExtractionCtrl.ValidateBackupDir(Host.NewDir()), empty));
            // The expected message is two resource strings joined by a newline.
            Assert.Equal(Resources.g_strInvalidBackUpDir + "\n" + Resources.g_strEmptyDirectory, empty.Seen);
        }

        /// <summary>
        /// Builds a backup folder with a DirPhysicalExtraction_Data dump plus .btn, .tpl, .prj and
        /// .cfg files at its root. Each is expected to land in its own working subfolder.
        /// </summary>
        private static string MakeBackup()
        {
            string dir = Host.NewDir();
            Host.Put(dir, "DirPhysicalExtraction_Data/dump.bin", "dump");
            Host.Put(dir, "buttons.btn", "button");
            Host.Put(dir, "main.tpl", "template");
            Host.Put(dir, "project.prj", "project");
            Host.Put(dir, "device.cfg", "config");
            return dir;
        }

        [Fact]
        public void RestoreReplacesWorkingDataWithTheBackup()
        {
            string dir = MakeBackup();
            DirManager.Instance.Reset();
            // A stray file already in the working data shows that restore replaces the working
            // folder rather than merging into it.
            Host.Put(Host.Work.FullName, "Text/stray.txt", "stray");

            Assert.True(Host.Run(() => ExtractionCtrl.ExtractionOpen(new DirectoryInfo(dir), false)));

            var dump = new FileInfo(Host.WorkFile("DirPhysicalExtraction_Data", "dump.bin"));
            Assert.Equal("dump", File.ReadAllText(dump.FullName));
            // The restored dump is expected to be read-only.
            Assert.True(dump.IsReadOnly);
            // The root files are sorted by extension: .btn goes to DirButton, .tpl to DirTemplate,
            // .prj to DirDefaultProjects and .cfg to Configuration.
            Assert.Equal("button", File.ReadAllText(Host.WorkFile("DirButton", "buttons.btn")));
            Assert.Equal("template", File.ReadAllText(Host.WorkFile("DirTemplate", "main.tpl")));
            Assert.Equal("project", File.ReadAllText(Host.WorkFile("DirDefaultProjects", "project.prj")));
            Assert.Equal("config", File.ReadAllText(Host.WorkFile("Configuration", "device.cfg")));
            Assert.False(File.Exists(Host.WorkFile("Text", "stray.txt")));
        }

        [Fact]
        public void RestoreSkipsAvoidedTypesAndRefusesInvalidFolders()
        {
            string dir = MakeBackup();
            string invalid = Path.GetDirectoryName(Host.Put(Host.NewDir(), "notes.doc", "doc"));
            DirManager.Instance.Reset();
            Host.Put(Host.Work.FullName, "Text/kept.txt", "kept");

            // The invalid folder is refused before the working data is touched, so kept.txt must
            // survive.
            Assert.False(Host.Run(() => ExtractionCtrl.ExtractionOpen(new DirectoryInfo(invalid), false)));
            Assert.True(File.Exists(Host.WorkFile("Text", "kept.txt")));

            // DirButton is avoided, so its folder must not be created, while DirTemplate is still
            // restored.
            Assert.True(Host.Run(() => ExtractionCtrl.ExtractionOpen(new DirectoryInfo(dir), false, new[] { GlobalTypes.eType.DirButton })));
            Assert.False(Directory.Exists(Host.WorkFile("DirButton")));
            Assert.True(File.Exists(Host.WorkFile("DirTemplate", "main.tpl")));
        }
    }
}
