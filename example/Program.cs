using ContentManager.Configuration;
using DataProxy;
using DirectoriesManager;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Example
{
    /// <summary>
    /// Uses DataProxy as its host program does, from a main form: empties the working folder,
    /// imports the files named after the pack, saves the working data into the pack, opens the
    /// pack again and prints what came back. Usage: Example PACK FILE...
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example PACK FILE...");
                return 2;
            }
            int exitCode = 1;
            var main = new Form { Text = AppConfig.Title };
            main.Shown += (sender, e) =>
            {
                var pack = new FileInfo(args[0]);
                DirManager.Instance.Reset();
                var types = TransferCtrl.Transfer(args.Skip(1).Select(Path.GetFullPath).ToList(), false, false);
                Console.WriteLine("Imported types: " + string.Join(", ", types));
                DirectoryInfo work = DirManager.Instance.WorkingDir;
                if (ContentCtrl.SaveContent(pack) && ContentCtrl.OpenContent(pack))
                {
                    Console.WriteLine("Restored from " + pack.FullName + " into " + work.FullName + ":");
                    foreach (FileInfo file in work.GetFiles("*", SearchOption.AllDirectories))
                        Console.WriteLine("  " + file.FullName.Substring(work.FullName.Length + 1) + " (" + file.Length + " bytes)");
                    exitCode = 0;
                }
                else
                {
                    Console.WriteLine("The pack could not be saved or opened.");
                }
                main.Close();
            };
            Application.Run(main);
            return exitCode;
        }
    }
}
