using ContentManager.Configuration;
using System;
using System.IO;

namespace DirectoriesManager
{
    /// <summary>
    /// The working folder, under the user's local application data and named after the application.
    /// </summary>
    public sealed class DirManager
    {
        private static readonly DirManager s_Instance = new DirManager();
        private readonly string m_WorkingPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppConfig.Title);

        public static DirManager Instance
        {
            get { return s_Instance; }
        }

        /// <summary>
        /// The working folder, made when missing.
        /// </summary>
        public DirectoryInfo WorkingDir
        {
            get { return Directory.CreateDirectory(m_WorkingPath); }
        }

        /// <summary>
        /// Empties the working folder, read-only files included.
        /// </summary>
        public void Reset()
        {
            DirectoryInfo workingDir = WorkingDir;
            foreach (FileInfo file in workingDir.GetFiles("*", SearchOption.AllDirectories))
                file.Attributes = FileAttributes.Normal;
            foreach (DirectoryInfo dir in workingDir.GetDirectories())
                dir.Delete(true);
            foreach (FileInfo file in workingDir.GetFiles())
                file.Delete();
        }
    }
}
