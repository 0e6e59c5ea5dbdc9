/*
 * Saves the working directory into a backup folder and opens a backup folder into the working
 * directory. Each runs on a thread-pool worker while a modal WaitForm blocks the calling thread.
 * The public entry packs the folder, avoid list, read-only flag and UI culture into a ThreadData,
 * queues the callback, shows the form, and returns the Result the worker wrote. The worker sets
 * its culture and thread name, copies, records success, and calls WaitForm.CloseIt in finally.
 * Saving runs an InsertStrategy action per working-directory subfolder. Opening runs an
 * ExtractStrategy action per known type, then links directories.
 */
using ContentManager.Configuration;
using DirectoriesManager;
using Logger;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Utilities.Extensions;
using WinForm;

namespace DataProxy
{
    public static class ExtractionCtrl
    {
        /// <summary>
        /// Overload with no avoid list, so every recognised subfolder is saved.
        /// </summary>
        public static bool ExtractionSave(DirectoryInfo srcDir) { return ExtractionSave(srcDir, null); }
        public static bool ExtractionSave(DirectoryInfo srcDir, IList<GlobalTypes.eType> avoid)
        {
            WaitForm frm = null;
            try
            {
                // Owner is the first open form when one exists, so the wait dialog sits over the
                // application; otherwise it is null.
                frm = new WaitForm()
                {
                    Message = Localization.Properties.Resources.g_strSavingPleaseWait,
                    Owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null,
                };
                // ThreadData is the only channel between this thread and the worker: inputs go in
                // here and Result comes back through it.
                ThreadData thrdDat = new ThreadData()
                {
                    Avoid = avoid,
                    Dir = srcDir,
                    CultInfo = CultureInfo.CreateSpecificCulture(ContentManager.Configuration.Properties.Settings.Default.UILanguage),
                };

                // The work is queued before ShowDialog because ShowDialog blocks this thread until
                // the form closes. The worker's finally calls WaitForm.CloseIt.
                ThreadPool.QueueUserWorkItem(new WaitCallback(ExtractionSave_WaitCallback), thrdDat);

                frm.ShowDialog();

                // Read after ShowDialog returns; the worker sets Result before its finally calls
                // CloseIt.
                return thrdDat.Result;
            }
            catch (Exception ex)
            {
                // Any exception on this thread is logged and reported in a message box, and the
                // save counts as failed.
                EventLogger.WriteEntry(AppConfig.Title, "Message:\r\n" + ex.Message + "\r\nStackTrace:\r\n" + ex.StackTrace);
                MessageBox.Show(Localization.Properties.Resources.g_strBackUpFailed, AppConfig.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
            finally
            {
                if (frm != null)
                {
                    frm.Dispose();
                    frm = null;
                }
            }
        }
        /// <summary>
        /// Setup errors are logged and then the copy is still attempted; a null dataInThread
        /// there will throw and land in the catch below.
        /// </summary>
        private static void ExtractionSave_WaitCallback(object threadData)
        {
            ThreadData dataInThread = null;
            try
            {
                dataInThread = threadData as ThreadData;
                if (dataInThread == null)
                {
                    return;
                }
                // Gives the pool thread the caller's UI culture, so localized resources used
                // during the copy resolve in the configured language.
                if (dataInThread.CultInfo != null)
                {
                    Thread.CurrentThread.CurrentUICulture = dataInThread.CultInfo;
                }
                // Pool threads are reused, so a name is set only when the thread has none.
                if (Thread.CurrentThread.Name == null)
                {
                    Thread.CurrentThread.Name = "Save Extraction";
                }
            }
            catch (Exception ex)
            {
                EventLogger.WriteEntry(AppConfig.Title, ex);
            }
            try
            {
                DirectoryInfo dstDir = dataInThread.Dir, dataDir = null;

                // Save stops without copying when the chosen folder is null or missing, or when
                // GenerateRootDir returns null. Otherwise that result becomes the folder that
                // receives the data.
                if (dstDir == null || !dstDir.Exists || (dataDir = dstDir.FullName.GenerateRootDir("Backup")) == null)
                {
                    dataInThread.Result = false;
                    return;
                }

                // Here the working directory is the source and the generated folder is the
                // destination. Dir only supplies the path GenerateRootDir builds from.
                Save(DirManager.Instance.WorkingDir, dataDir, dataInThread.Avoid);

                dataInThread.Result = true;
            }
            catch
            {
                // A copy failure becomes Result false; nothing is logged here.
                dataInThread.Result = false;
            }
            finally
            {
                WaitForm.CloseIt();
            }
        }
        /// <summary>
        /// Walks only the immediate subfolders of srcRoot, matching each name case-insensitively
        /// against the GlobalInfo.LookUp values. Folders that map to Unknown or to an avoided type
        /// are skipped, as are types whose InsertStrategy is null.
        /// </summary>
        private static void Save(DirectoryInfo srcRoot, DirectoryInfo dstRoot, IList<GlobalTypes.eType> avoid)
        {
            foreach (DirectoryInfo dir in srcRoot.GetDirectories())
            {
                // With no match, FirstOrDefault yields a default KeyValuePair, whose Key is
                // default(eType).
                KeyValuePair<GlobalTypes.eType, string> pair = GlobalInfo.LookUp.FirstOrDefault(pair2 => pair2.Value.Equals(dir.Name, StringComparison.OrdinalIgnoreCase));
                if (pair.Key != GlobalTypes.eType.Unknown && (avoid == null || !avoid.Contains(pair.Key)))
                {
                    Action<DirectoryInfo, DirectoryInfo, string> act = InsertStrategy.Factory(pair.Key);
                    if (act != null)
                    {
                        // The whole working root is passed, not the matched subfolder, with the
                        // destination folder's name as the string argument.
                        act(srcRoot, dstRoot, dstRoot.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Overload that opens every type.
        /// </summary>
        public static bool ExtractionOpen(DirectoryInfo srcDir, bool readOnly) { return ExtractionOpen(srcDir, readOnly, null); }
        public static bool ExtractionOpen(DirectoryInfo srcDir, bool readOnly, IList<GlobalTypes.eType> avoid)
        {
            // Validation runs on this thread before the wait form appears, so its warnings show
            // normally. An invalid folder returns false without touching the working directory.
            if (srcDir == null || !srcDir.Exists || !ValidateBackupDir(srcDir.FullName))
            {
                return false;
            }

            WaitForm frm = null;
            try
            {
                frm = new WaitForm()
                {
                    Message = Localization.Properties.Resources.g_strOpeningPleaseWait,
                    Owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null,
                };
                // ReadOnly reaches every ExtractStrategy action, unless the type is itself marked
                // read-only.
                ThreadData thrdDat = new ThreadData()
                {
                    Dir = srcDir,
                    Avoid = avoid,
                    ReadOnly = readOnly,
                    CultInfo = CultureInfo.CreateSpecificCulture(ContentManager.Configuration.Properties.Settings.Default.UILanguage),
                };
                ThreadPool.QueueUserWorkItem(new WaitCallback(ExtractionOpen_WaitCallback), thrdDat);

                frm.ShowDialog();

                return thrdDat.Result;
            }
            catch (Exception ex)
            {
                // Unlike save, an open failure here is only logged, with no message box.
                EventLogger.WriteEntry(AppConfig.Title, "Message:\r\n" + ex.Message + "\r\nStackTrace:\r\n" + ex.StackTrace);

                return false;
            }
            finally
            {
                if (frm != null)
                {
                    frm.Dispose();
                    frm = null;
                }
            }
        }
        private static void ExtractionOpen_WaitCallback(object threadData)
        {
            ThreadData dataInThread = null;
            try
            {
                if (threadData == null)
                {
                    return;
                }
                dataInThread = threadData as ThreadData;
                if (dataInThread == null)
                {
                    return;
                }
                if (dataInThread.CultInfo != null)
                {
                    Thread.CurrentThread.CurrentUICulture = dataInThread.CultInfo;
                }
                if (Thread.CurrentThread.Name == null)
                {
                    Thread.CurrentThread.Name = "Open Extraction";
                }
            }
            catch (Exception ex)
            {
                EventLogger.WriteEntry(AppConfig.Title, ex);
            }
            try
            {
                // Reset is called before Open copies into WorkingDir. If either throws, Result is
                // false and the form still closes through finally.
                DirManager.Instance.Reset();
                Open(dataInThread.Dir, DirManager.Instance.WorkingDir, dataInThread.ReadOnly, dataInThread.Avoid);
                dataInThread.Result = true;
            }
            catch
            {
                dataInThread.Result = false;
            }
            finally
            {
                WaitForm.CloseIt();
            }
        }
        /// <summary>
        /// srcRoot is the backup folder. If it is null or missing, the method returns without
        /// copying or linking.
        /// </summary>
        private static void Open(DirectoryInfo srcRoot, DirectoryInfo dstRoot, bool readOnly, IList<GlobalTypes.eType> avoid)
        {
            if (srcRoot == null || !srcRoot.Exists)
            {
                return;
            }
            // Iterates every key of GlobalInfo.Dict except those in the avoid list, treating a
            // null list as empty. Types for which Factory returns null are skipped.
            foreach (GlobalTypes.eType type in GlobalInfo.Dict.Keys.Except(avoid ?? new List<GlobalTypes.eType>()))
            {
                Action<DirectoryInfo, DirectoryInfo, bool> act = ExtractStrategy.Factory(type);
                if (act != null)
                {
                    // A type marked IsReadOnly always gets true; the others get the caller's flag.
                    // For example, readOnly false with a read-only type passes true.
                    act(srcRoot, dstRoot, GlobalInfo.Dict[type].IsReadOnly ? true : readOnly);
                }
            }
            // Linking runs once, after every type has been copied.
            Common.LinkIntDirs(dstRoot, false);
        }

        /// <summary>
        /// Accepts a folder when it holds at least one recognised file, either at its root or in a
        /// subfolder named for a type. An empty or unreadable folder shows a warning. A null, empty
        /// or missing path returns false with no message.
        /// </summary>
        public static bool ValidateBackupDir(string dirPath)
        {
            try
            {
                if (string.IsNullOrEmpty(dirPath) || !Directory.Exists(dirPath))
                {
                    return false;
                }
                if (Directory.GetFiles(dirPath).Length == 0 && Directory.GetDirectories(dirPath).Length == 0)
                {
                    ErrMessage(Localization.Properties.Resources.g_strEmptyDirectory);
                    return false;
                }
                DirectoryInfo dir = new DirectoryInfo(dirPath);
                DirectoryInfo[] subDirs = dir.GetDirectories();
                FileInfo[] rootFiles = dir.GetFiles();

                if (rootFiles != null)
                {
                    for (int i = 0, iLen = rootFiles.Length; i < iLen; i++)
                    {
                        foreach (GlobalTypes.eType type in GlobalInfo.LookUp.Keys)
                        {
                            // Configuration files at the root count only in forensic mode.
                            if (!ContentManager.Configuration.Properties.Settings.Default.ForensicMode && GlobalTypes.eType.Configuration == type)
                            {
                                continue;
                            }
                            // A root file qualifies when its name is legal and some data type
                            // supports its extension. For example, if a data type supported .jpg,
                            // photo.jpg at the root would validate the folder.
                            if (GlobalInfo.IsDataType(type) && rootFiles[i].Name.IsFileNameLegal() && FileExts.IsExtSupported(type, Path.GetExtension(rootFiles[i].Name)))
                            {
                                return true;
                            }
                        }
                    }
                }

                // A subfolder counts only if its name matches a LookUp value case-insensitively;
                // empty subfolders are skipped. The first file whose extension that type supports
                // validates the folder.
                for (int i = 0, iLen = subDirs.Length; i < iLen; i++)
                {
                    FileInfo[] files = subDirs[i].GetFiles();
                    if (files == null || files.Length == 0)
                    {
                        continue;
                    }
                    KeyValuePair<GlobalTypes.eType, string> pair = GlobalInfo.LookUp.FirstOrDefault(pair2 => pair2.Value.Equals(subDirs[i].Name, StringComparison.OrdinalIgnoreCase));
                    if (pair.Key == GlobalTypes.eType.Unknown)
                        continue;
                    for (int j = 0, jLen = files.Length; j < jLen; j++)
                        if (FileExts.IsExtSupported(pair.Key, Path.GetExtension(files[j].FullName)))
                            return true;
                }
            }
            catch (Exception ex)
            {
                EventLogger.WriteEntry(AppConfig.Title, "Message:\r\n" + ex.Message + "\r\nStackTrace:\r\n" + ex.StackTrace);
                // The exception text is appended to the invalid-folder warning.
                ErrMessage(ex.Message);
                return false;
            }

            return false;
        }
        /// <summary>
        /// Shows the generic invalid-backup text, a newline, then the specific reason.
        /// </summary>
        private static void ErrMessage(string appendMsg)
        {
            MessageBox.Show(
                        Localization.Properties.Resources.g_strInvalidBackUpDir + "\n" + appendMsg,
                        AppConfig.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
