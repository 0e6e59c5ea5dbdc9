/*
 * Copies chosen PC files into the working directory, using one handler per content type, while a
 * modal wait form blocks the UI. Transfer fills a TransThreadData, queues Transfer_WaitCallback on
 * the thread pool and shows the wait form. The callback writes the list of transferred types into
 * that same object and closes the form through WaitForm.CloseIt. Transfer then reads the list
 * back, and on an exception it logs the error and returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WinForm;
using ContentManager.Configuration;
using System.IO;
using System.Windows.Forms;
using Logger;
using Utilities;
using System.Threading;
using System.Globalization;

namespace DataProxy
{
    public static class TransferCtrl
    {
        public static IList<GlobalTypes.eType> Transfer(IList<string> files,
                                                        bool mediaPromptOnOverride,
                                                        bool dataPromptOnOverride)
        {
            // A null list transfers nothing and skips the wait form.
            if (files == null)
                return new List<GlobalTypes.eType>();

            WaitForm waitForm = null;
            try
            {
                //Create wait form
                waitForm = new WaitForm()
                {
                    Message = Localization.Properties.Resources.g_strProcessingPleaseWait,
                    Owner   = (Application.OpenForms.Count > 0) ? Application.OpenForms[0] : null,
                };

                //提交线程池
                var threadData = new TransThreadData()
                {
                    Files   = files,
                    IsMediaPrompt = mediaPromptOnOverride,
                    IsDataPrompt  = dataPromptOnOverride,
                    CultInfo = CultureInfo.CreateSpecificCulture(ContentManager.Configuration.Properties.Settings.Default.UILanguage),
                };
                // The work runs on a pool thread while ShowDialog below keeps the UI responsive;
                // CultInfo above lets that thread load text in the configured UI language.
                ThreadPool.QueueUserWorkItem(Transfer_WaitCallback, threadData);

                //显示模式对话框
                waitForm.ShowDialog();

                // Read only after ShowDialog returns, which happens when the callback's finally
                // closes the wait form after the query has run.
                return threadData.Transfered;
            }
            catch (Exception ex)
            {
                //Debug error message
                EventLogger.WriteEntry(AppConfig.Title, "Message:\r\n" + ex.Message + "\r\nStackTrace:\r\n" + ex.StackTrace);

                return new List<GlobalTypes.eType>();
            }
            finally
            {
                if (waitForm != null)
                {
                    waitForm.Dispose();
                    waitForm = null;
                }
            }
        }//Transfer()
    
        #region wait thread call back
        /****************************************************
        * 功能描述: 
        *      pc to ume transfer thread proc
        *****************************************************/
        private static void Transfer_WaitCallback(object threadData)
        {
            TransThreadData thData = null;
            try
            {
                if (threadData == null)
                    return;

                thData = threadData as TransThreadData;
                if (thData == null)
                    return;

                CultureInfo cInfo = thData.CultInfo;
                if (cInfo != null)
                    Thread.CurrentThread.CurrentUICulture = cInfo;

                // Pool threads are reused and a thread's Name can be set only once, so it is named
                // only while it is still unnamed.
                if (Thread.CurrentThread.Name == null)
                    Thread.CurrentThread.Name = "Transfer";
            }
            catch (Exception ex)
            {
                EventLogger.WriteEntry(AppConfig.Title, ex);
            }

            //中断wait form
            try
            {
                //Query support type collection
                thData.Transfered =
                    (from file in thData.Files                                                          //枚举每一个文件
                     let ext = Path.GetExtension(file)
                     where FileExts.IsExtTransferable(ext)                                              //检测扩展名
                     select new { File = file,                                                          //查询能力集合
                                  Type = GlobalInfo.LookUp.Keys.FirstOrDefault(key => FileExts.IsExtSupported(key, ext)) })
                     .Select(trans => new { trans.Type, File = new FileInfo(trans.File) })              //获取文件操作
                     .Aggregate(new List<GlobalTypes.eType>(),
                                (seed, trans) =>
                                {
                                    //媒体数据单次传输按列表类型
                                    if (seed.Contains(trans.Type) &&
                                        GlobalInfo.IsDataType(trans.Type))
                                        return seed;

                                    //Get transfer handler
                                    var transferHandler = TransferStrategy.Factory(trans.Type);
                                    // Each file's Type is the first LookUp key whose extensions
                                    // include the file's extension, or the enum's default value if
                                    // none matches. A data type already in the list is skipped
                                    // above. So with two files of one data type, the first
                                    // successful copy adds the type and the second file is passed
                                    // over; if the first copy fails, the second is still tried.
                                    if (transferHandler == null)
                                        return seed;

                                    // Data types use the data prompt flag and other types use the
                                    // media prompt flag. The third argument is true when the
                                    // type's entry is read-only or forensic mode is on, and the
                                    // type is added only when the handler reports success.
                                    if (transferHandler(trans.File,
                                                        GlobalInfo.IsDataType(trans.Type) ? thData.IsDataPrompt : thData.IsMediaPrompt,
                                                        ((GlobalInfo.Dict[trans.Type].IsReadOnly) || (ContentManager.Configuration.Properties.Settings.Default.ForensicMode))))
                                        seed.Add(trans.Type);

                                    // A media type can be added once per copied file, which is why
                                    // Distinct follows.
                                    return seed;
                                })
                     .Distinct()
                     .ToList();
            }
            catch (Exception ex)
            {
                EventLogger.WriteEntry(AppConfig.Title, ex);
            }
            finally
            {
                // Runs even when the query throws, so the wait dialog in Transfer is closed either
                // way.
                WaitForm.CloseIt();
            }
        }//Transfer_WaitCallback()
        #endregion
    }//class TransferCtrl
}//namespace DataProxy
