using ContentManager.Configuration;
using Logger;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Utilities.Extensions
{
    /// <summary>
    /// File and folder helpers.
    /// </summary>
    public static class ExFiles
    {
        public static void ToFile(string path, string text)
        {
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// True when the name is not empty and holds no invalid file-name character.
        /// </summary>
        public static bool IsFileNameLegal(this string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Makes a new folder called name under path, or name(1), name(2)... when that is taken;
        /// null when it can't be made.
        /// </summary>
        public static DirectoryInfo GenerateRootDir(this string path, string name)
        {
            try
            {
                string dirPath = Path.Combine(path, name);
                for (int index = 1; Directory.Exists(dirPath) || File.Exists(dirPath); index++)
                    dirPath = Path.Combine(path, name + "(" + index + ")");
                return Directory.CreateDirectory(dirPath);
            }
            catch (Exception exc)
            {
                EventLogger.WriteEntry(AppConfig.Title, exc);
                return null;
            }
        }

        /// <summary>
        /// True when the folder is missing or holds nothing.
        /// </summary>
        public static bool EmptyDir(this DirectoryInfo dir)
        {
            dir.Refresh();
            return !dir.Exists || !dir.EnumerateFileSystemInfos().Any();
        }

        /// <summary>
        /// Copies the files into the folder, which is made when missing. With prompt, the user is
        /// asked before a file there is overwritten. True when every file was copied.
        /// </summary>
        public static bool CopyFilesToDir(this FileInfo[] files, DirectoryInfo dir, bool prompt)
        {
            bool copiedAll = true;
            dir.Create();
            foreach (FileInfo file in files)
            {
                string dstFile = Path.Combine(dir.FullName, file.Name);
                if (prompt && File.Exists(dstFile) &&
                    DialogResult.Yes != MessageBox.Show(dstFile + "\nalready exists. Overwrite it?", AppConfig.Title,
                                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    copiedAll = false;
                    continue;
                }
                try
                {
                    file.CopyTo(dstFile, true);
                }
                catch (Exception exc)
                {
                    EventLogger.WriteEntry(AppConfig.Title, exc);
                    copiedAll = false;
                }
            }
            return copiedAll;
        }
    }
}
