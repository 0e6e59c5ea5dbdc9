/*
 * Checks a round trip through the content pack. Three files of different kinds are imported into
 * the working folder, saved to a pack, the working data is reset, and the pack is reopened. Each
 * file must come back in its type's folder with its text unchanged.
 */
using ContentManager.Configuration;
using DirectoriesManager;
using System.IO;
using System.Linq;
using Xunit;

namespace DataProxy.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void ImportedFilesComeBackFromTheSavedPack()
        {
            DirManager.Instance.Reset();
            string src = Host.NewDir();
            var files = new[] { Host.Put(src, "note.txt", "hello"), Host.Put(src, "photo.jpg", "jpeg"), Host.Put(src, "day.ics", "event") };
            var types = Host.Run(() => TransferCtrl.Transfer(files, false, false));
            // The result is sorted first, so the expected array follows the enum's order
            // (eCalendar, Text, Image), not the order the files were passed in.
            Assert.Equal(new[] { GlobalTypes.eType.eCalendar, GlobalTypes.eType.Text, GlobalTypes.eType.Image }, types.OrderBy(type => type).ToArray());

            var pack = new FileInfo(Path.Combine(src, "work.pack"));
            Assert.True(Host.Run(() => ContentCtrl.SaveContent(pack)));
            // Resetting between the save and the open means the files read below can only have
            // come from the pack.
            DirManager.Instance.Reset();
            Assert.True(Host.Run(() => ContentCtrl.OpenContent(pack)));

            Assert.Equal("hello", File.ReadAllText(Host.WorkFile("Text", "note.txt")));
            Assert.Equal("jpeg", File.ReadAllText(Host.WorkFile("Image", "photo.jpg")));
            Assert.Equal("event", File.ReadAllText(Host.WorkFile("eCalendar", "day.ics")));
        }
    }
}
