// STAND-IN: the device and its link are a host program that is not rebuilt here. This small
// library lets DataProxy's device sessions run: the device is the folder named by the environment
// variable LINK_DEVICE_DIR, and a session reads each of its files at the link's pace, reporting
// it in the TransferProgress.
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Link
{
    /// <summary>
    /// Runs one session with the device folder; Abort stops it from any thread.
    /// </summary>
    public class LinkManager : IDisposable
    {
        private const int ChunkSize = 16384;
        private const int ChunkDelay = 10;
        private readonly TransferProgress m_Progress;
        private volatile bool m_Abort;

        /// <summary>
        /// The flag is the host's session option; the stand-in has no use for it.
        /// </summary>
        public LinkManager(TransferProgress progress, bool option)
        {
            m_Progress = progress;
        }

        public bool bAbort
        {
            get { return m_Abort; }
        }

        /// <summary>
        /// kConnectionFailed when no device folder is there, kAborted once Abort was called,
        /// else kSuccess after every file was read.
        /// </summary>
        public eLinkManager ProcessSession(Control owner)
        {
            string device = Environment.GetEnvironmentVariable("LINK_DEVICE_DIR");
            if (string.IsNullOrEmpty(device) || !Directory.Exists(device))
                return eLinkManager.kConnectionFailed;

            byte[] buffer = new byte[ChunkSize];
            foreach (var file in new DirectoryInfo(device).GetFiles("*", SearchOption.AllDirectories))
            {
                m_Progress.FileName = file.Name;
                m_Progress.FileSize = file.Length;
                m_Progress.FileProgress = 0;
                using (var stream = file.OpenRead())
                {
                    long done = 0;
                    int read;
                    while (!m_Abort && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        done += read;
                        m_Progress.FileProgress = (int)(done * 100 / file.Length);
                        Thread.Sleep(ChunkDelay);
                    }
                }
                if (m_Abort)
                    return eLinkManager.kAborted;
                m_Progress.FileProgress = 100;
            }
            return m_Abort ? eLinkManager.kAborted : eLinkManager.kSuccess;
        }

        public void Abort()
        {
            m_Abort = true;
        }

        public void Dispose()
        {
        }
    }
}
