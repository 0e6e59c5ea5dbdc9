/*
 * Places files into the working directory by content type and runs a device link session behind a
 * progress dialog. TransferStrategy.Factory returns a copy delegate that writes under a folder
 * named after the type. UmeTrasfer.Read and Write share one TransferProgress between a pool thread
 * running ProcessSession and a SimpleTransferForm that polls it. The thread stores its outcome in
 * the TrasferData and then sets Terminate, which ends the dialog so the caller can read that
 * outcome. A lock on the instance keeps Abort and the session's cleanup apart.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ContentManager;
using ContentManager.Configuration;
using Utilities.Extensions;
using DirectoriesManager;

namespace DataProxy
{
    public static class TransferStrategy
    {
        /// <summary>
        /// The delegate takes the file, a prompt flag passed to CopyFilesToDir and a link flag, and
        /// returns true when the file was placed. Calendar and Misc also build auxiliary
        /// directories after copying; all other types only copy.
        /// </summary>
        public static Func<FileInfo, bool, bool, bool> Factory(GlobalTypes.eType type)
        {
            Func<FileInfo, bool, bool, bool> result = null;

            // Computed once per Factory call and captured by the delegate; for eMisc it is the
            // working directory's subfolder named eMisc.
            var dstDir = new DirectoryInfo(Path.Combine(DirManager.Instance.WorkingDir.FullName,
                                           type.ToString()));
            switch (type)
            {
                case GlobalTypes.eType.eCalendar:
                case GlobalTypes.eType.eMisc:
                    // The copy goes ahead only when EmptyDir returns true for the destination.
                    // After a successful copy, auxiliary directories are made from the source
                    // file's folder using the link flag, and Common.LinkIntDirs runs on the
                    // working directory with true.
                    result = delegate(FileInfo file, bool prompt, bool link)
                             {
                                 //不是空目录
                                 if (!dstDir.EmptyDir())
                                     return false;

                                 //拷贝文件
                                 if (new[] { file }.CopyFilesToDir(dstDir, prompt))
                                 {
                                     //辅助目录
                                     Common.MakeAuxiliaryDirs(file.Directory,
                                                              DirManager.Instance.WorkingDir,
                                                              type,
                                                              link);
                                     Common.LinkIntDirs(DirManager.Instance.WorkingDir, true);
                                     return true;
                                 }

                                 return false;
                             };
                    break;
                default:
                    // A data type must pass the same EmptyDir condition before copying; any other
                    // type is copied without that check.
                    result = delegate(FileInfo file, bool prompt, bool link)
                             {
                                 return ((GlobalInfo.IsDataType(type) && !dstDir.EmptyDir()) ? false :
                                         new[] { file }.CopyFilesToDir(dstDir, prompt));
                             };
                    break;
            }
            return result;
        }//Factory()
    }//class TransferStrategy

    public class UmeTrasfer : IDisposable
    {
        #region Data Members
        private bool _Disposed;
        #endregion

        #region Private Methods
        private void ProcessSession
            (
                object      data
            )
        {
            // thData brings in the culture, thread name, owner and progress, and carries Result
            // back out to Read or Write.
            var thData = data as TrasferData;
            try
            {
                if (thData != null)
                {
                    var cInfo = thData.CInfo;
                    if (cInfo != null)
                        Thread.CurrentThread.CurrentUICulture = cInfo;
                }

                // Pool threads are reused and Name can be set only once, hence the null check.
                if (Thread.CurrentThread.Name == null)
                    Thread.CurrentThread.Name = thData.Name;

                Owner = thData.Owner;

                //Active sync is interference!
                if (!CloseActiveSynch(Owner))
                {
                    // Declining to close ActiveSync ends the session as failed; the finally block
                    // still sets Terminate, so the dialog closes.
                    thData.Result = false;
                    return;
                }

                LnkManager = new Link.LinkManager(thData.Progress, false);

                // Only kSuccess counts as success; a failed connection also shows a message, and
                // every other code is a plain failure.
                var result = LnkManager.ProcessSession(Owner);
                switch (result)
                {
                    case Link.eLinkManager.kConnectionFailed:
                        // The message goes through Owner.Invoke, which waits until the user
                        // dismisses it. So Result and Terminate are set only afterwards, and the
                        // progress dialog stays open meanwhile.
                        ConnectionFailedMsg();
                        thData.Result = false;
                        break;
                    case Link.eLinkManager.kSuccess:
                        thData.Result = true;
                        break;
                    default:
                        thData.Result = false;
                        break;
                }
            }
            catch (Exception)
            {
                ConnectionFailedMsg();
                thData.Result = false;
            }
            finally
            {
                // Cleared after disposal so a later Abort finds null and does nothing; the lock keeps
                // an Abort from the UI thread from running in between.
                lock (this)
                {
                    if (LnkManager != null)
                    {
                        LnkManager.Dispose();
                        LnkManager = null;
                    }
                }
                // Set after Result, so when the dialog sees it and returns OK, the caller reads
                // the final Result.
                thData.Progress.Terminate = true;
            }
        }//ProcessSession()

        private void ConnectionFailedMsg()
        {
            // This runs on a pool thread, so the message box is marshalled to Owner's UI thread,
            // and Invoke blocks until it is closed.
            Owner.Invoke(new Action(delegate()
            {
                try
                {
                    MessageBox.Show(Owner,
                                    string.Format(Localization.Properties.Resources.g_strConnectionFailed, AppConfig.DeviceName),
                                    AppConfig.Title,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Hand);
                }
                catch (Exception ex)
                {
                    Logger.EventLogger.WriteEntry("UME transfer", ex);
                }
            }));
        }//ConnectionFailedMsg()
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns true when ActiveSync is not running, or when the user agrees and it closes.
        /// Returns false when the user says No, or when closing fails after that failure is
        /// reported. Each message box runs on owner's UI thread through Invoke.
        /// </summary>
        public static bool CloseActiveSynch(Control owner)
        {
            // Starts as No, so if showing the question throws, the answer counts as a refusal.
            var DResult = DialogResult.No;
            if (ActiveSync.IsActiveSync())
            {
                owner.Invoke(new Action(delegate()
                {
                    try
                    {
                        DResult = MessageBox.Show(
                            owner,
                            string.Format(Localization.Properties.Resources.g_strActiveSyncInterference, AppConfig.DeviceName),
                            AppConfig.Title,
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Exclamation
                            );
                    }
                    catch (Exception ex)
                    {
                        Logger.EventLogger.WriteEntry("Session", ex);
                    }
                }));

                // DResult is read only after Invoke has returned, so the answer set on the UI
                // thread is visible here.
                if (DialogResult.No == DResult)
                {
                    return false;
                }
                else if (DialogResult.Yes == DResult)
                {
                    if (!ActiveSync.CloseActiveSync())
                    {
                        owner.Invoke(new Action(delegate()
                        {
                            try
                            {
                                MessageBox.Show(
                                    owner,
                                    Localization.Properties.Resources.g_strFailedToCloseActiveSync,
                                    AppConfig.Title,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Hand
                                    );
                            }
                            catch (Exception ex)
                            {
                                Logger.EventLogger.WriteEntry("Session", ex);
                            }
                        }));

                        return false;
                    }//ActiveSync.CloseActiveSync
                }//if (DialogResult.Yes == DResult)
            }

            return true;
        }//CloseActiveSynch()

        public void Abort()
        {
            lock (this)
            {
                // Runs under the same lock as ProcessSession's cleanup, so it does nothing once
                // the manager has been disposed and cleared, or while an abort is already under
                // way.
                if ((LnkManager == null) ||
                    (LnkManager.bAbort))
                    return;

                LnkManager.Abort();
            }
        }//Abort()

        /****************************************************
        * 功能描述: 
        *      进行读数据操作
        *****************************************************/
        public bool Read
            (
                string                  action,
                System.Globalization.CultureInfo culture
            )
        {
            //Create transfer progress
            var progress = new Link.TransferProgress();

            //Thread parameters
            var threadParams = new TrasferData()
            {
                Name     = "Read Transfer Thread",
                Owner    = (Application.OpenForms.Count > 0) ? Application.OpenForms[0] : null,
                Progress = progress,
                CInfo    = culture,
            };

            // ShowDialog returns Cancel when the user presses Cancel and OK once the worker sets
            // Terminate, and by then Result holds the session outcome. A true result then runs
            // Common.LinkIntDirs on the working directory with false.
            try
            {
                //Create progress form
                ProgressForm = new SimpleTransferForm(false, action, progress, this);

                //Thread driven
                ThreadPool.QueueUserWorkItem(ProcessSession, threadParams);

                //Show Form
                var rslt = (DialogResult.Cancel == ProgressForm.ShowDialog()) ? true : threadParams.Result;

                //连接转储目录
                if (rslt)
                    Common.LinkIntDirs(DirManager.Instance.WorkingDir, false);

                return rslt;
            }
            catch
            {
                // An exception while creating or showing the dialog, or while linking directories,
                // is reported as failure.
                return false;
            }
            finally
            {
                // Disposing the form here also disposes its polling timer.
                if (ProgressForm != null)
                {
                    ProgressForm.Close();
                    ProgressForm.Dispose();
                    ProgressForm = null;
                }
            }
        }//Read()

        /****************************************************
        * 功能描述: 
        *      进行写数据操作
        *****************************************************/
        public bool Write
            (
                string                  action,
                System.Globalization.CultureInfo culture
            )
        {
            //Create transfer progress
            var progress = new Link.TransferProgress();

            //Thread parameters
            var threadParams = new TrasferData()
            {
                Name     = "Write Transfer Thread",
                Owner    = (Application.OpenForms.Count > 0) ? Application.OpenForms[0] : null,
                Progress = progress,
                CInfo    = culture,
            };

            // Same flow as Read, apart from the thread name and the restore picture the dialog
            // shows.
            try
            {
                //Create progress form
                ProgressForm = new SimpleTransferForm(true, action, progress, this);

                //Thread driven
                ThreadPool.QueueUserWorkItem(ProcessSession, threadParams);

                //Show Form
                var rslt = (DialogResult.Cancel == ProgressForm.ShowDialog()) ? true : threadParams.Result;

                //连接转储目录
                if (rslt)
                    Common.LinkIntDirs(DirManager.Instance.WorkingDir, false);

                return rslt;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (ProgressForm != null)
                {
                    ProgressForm.Close();
                    ProgressForm.Dispose();
                    ProgressForm = null;
                }
            }
        }//Write()
        #endregion

        #region Disposer
        /************************************
        * Reclaim the resource here! 
        ************************************/
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Abort runs only on the first call; later calls change nothing.
            if (!_Disposed)
            {
                Abort();
            }
            _Disposed = true;
        }

        ~UmeTrasfer()
        {
            Dispose(false);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Holds the first open form at the start of Read or Write; it is the parent and UI thread
        /// for message boxes.
        /// </summary>
        Control Owner { get; set; }
        /// <summary>
        /// Exists only while ProcessSession runs a session, and is set back to null under the lock
        /// after disposal.
        /// </summary>
        Link.LinkManager LnkManager { get; set; }
        SimpleTransferForm ProgressForm { get; set; }
        #endregion
    }//class UmeTrasfer
}//namespace DataProxy
