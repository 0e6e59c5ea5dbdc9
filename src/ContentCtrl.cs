using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Forms;
using ContentManager.Configuration;
using System.Security.Cryptography;
using System.Threading;
using ExtendedCrypto;
using Utilities.Extensions;
using ContentManager;
using WinForm;
using Localization.Properties;
using System.Globalization;
using Logger;

namespace DataProxy
{
  /// <summary>
  /// Static class containing routines for storing content.
  /// </summary>
  public static class ContentCtrl
  {
    #region Content Control
    #region File Save
    /// <summary>
    /// Default save routine
    /// </summary>
    /// <param name="dstFile">Destinated file</param>
    public static bool SaveContent(FileInfo dstFile)
    {
      // Saves without a password: Password stays null, so the worker writes the plain format.
      WaitForm waitForm = null;
      try
      {
        waitForm = new WaitForm
        {
          Message = Resources.g_strSavingPleaseWait,
          Owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null
        };
        // Prepare thread data passing to thread
        var threadData = new SaveThreadData
          {
            File = dstFile,
            CultInfo = CultureInfo.CurrentCulture
          };
        // The work item is queued before ShowDialog, which blocks this thread until the worker
        // calls WaitForm.CloseIt; Result is read only after that.
        ThreadPool.QueueUserWorkItem(SaveContent_WaitCallback, threadData);
        waitForm.ShowDialog();
        return threadData.Result;
      }
      catch (Exception exc)
      {
        EventLogger.WriteEntry(ContentManager.Configuration.AppConfig.Title,
          "Message:\r\n" + exc.Message + "\r\nStackTrace:\r\n" + exc.StackTrace);
        
        return false;
      }
      finally
      {
        if (waitForm != null)
        {
          waitForm.Dispose();
          waitForm = null;
        }
      }
    }

    /// <summary>
    /// Re-defined member function to provide password enabled saving
    /// </summary>
    /// <param name="dstFile">Destinated file</param>
    /// <param name="genPassword">Tells if the user shall enter a new password</param>
    /// <param name="readOnly">Tells if the content pack is marked as readonly</param>
    /// <param name="saveAs">Tells if the content is saved under a new name</param>
    public static bool SaveContent(FileInfo dstFile, bool genPassword, bool readOnly, bool saveAs)
    {
      byte[] password = null, publicKey = null;
      WaitForm waitForm = null;

      try
      {
        // The password is asked for before the wait form opens, so cancelling returns false before
        // anything is written.
        if (genPassword)
        {
          /// We must ask user to enter his password here in order to block any
          /// attempt on canceling the procedure once the saving process begins.

          using (PasswordAsker pswdAsker = new PasswordAsker(false))
          {
            if (pswdAsker.ShowDialog() == DialogResult.Cancel) return false;
            UserPassword = pswdAsker.SelectedPassword;
          }
        }
        else if (saveAs)
        {
          /// Notify that no user password is provided and ASCII code will used to
          /// generate the basic encryption key.

          UserPassword = string.Empty;
        }

        // With neither genPassword nor saveAs, UserPassword keeps its value from the last open or
        // save. An empty value leaves password and publicKey null, and the pack is written
        // unencrypted.
        if (!string.IsNullOrEmpty(UserPassword))
        {
          if (!GenerateUserPassword(UserPassword, ref password, ref publicKey))
            return false;
        }

        waitForm = new WaitForm()
        {
          Message = Resources.g_strSavingPleaseWait,
          Owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null
        };
        // Prepare thread data passing to thread
        var threadData = new SaveThreadData
          {
            File = dstFile,
            ReadOnly = readOnly,
            Password = password,
            PublicKey = publicKey,
            CultInfo = CultureInfo.CreateSpecificCulture(ContentManager.Configuration.Properties.Settings.Default.UILanguage)
          };
        ThreadPool.QueueUserWorkItem(SaveContent_WaitCallback, threadData);
        waitForm.ShowDialog();
        return threadData.Result;
      }
      catch (Exception exc)
      {
        EventLogger.WriteEntry(ContentManager.Configuration.AppConfig.Title, 
          "Message:\r\n" + exc.Message + "\r\nStackTrace:\r\n" + exc.StackTrace);
        
        return false;
      }
      finally
      {
        if (waitForm != null)
        {
          waitForm.Dispose();
          waitForm = null;
        }
      }
    }

    private static void SaveContent_WaitCallback(object threadData)
    {
      SaveThreadData dataInThread = null;

      try
      {
        if (threadData == null) return;
        dataInThread = threadData as SaveThreadData;
        if (dataInThread == null)return;
        // Sets the pool thread's UI culture so resource strings loaded there are localised. The
        // name is set only when absent, because a thread's name can be set just once.
        var cultInfo = dataInThread.CultInfo;
        if (cultInfo != null)
          Thread.CurrentThread.CurrentUICulture = cultInfo;
        if (Thread.CurrentThread.Name == null)
          Thread.CurrentThread.Name = "Save Content/ Report Pack";
      }
      catch (Exception exc)
      {
        EventLogger.WriteEntry(AppConfig.Title, exc);
      }

      try
      {
        // Layout, read back in the same order by OpenContent_WaitCallback and DecryptFileStream:
        // signature, 4-byte format version, 1 flag byte, and, when the flag is set, a 12-byte
        // public key and a 16-byte masked password. A 16-byte hash and the body follow. The file
        // is opened ReadWrite because WritePlainStream reads its own output back to hash it.
        using (var dstStream = new FileStream(dataInThread.File.FullName,
          FileMode.Create, FileAccess.ReadWrite, FileShare.None))
        {
          dstStream.Write(SIGNATURE, 0, SIGNATURE.Length);
          dstStream.Write(System.BitConverter.GetBytes(CURRENT_CONTENT_PACK_FORMAT_VERSION), 0, 4);
          // BitConverter.GetBytes(bool) gives a single byte, 1 or 0; the reader treats only 0x01
          // as protected.
          dstStream.Write(System.BitConverter.GetBytes(dataInThread.PublicKey != null), 0, 1);
          if (dataInThread.PublicKey != null)
          {
            dstStream.Write(dataInThread.PublicKey, 0, dataInThread.PublicKey.Length);
            byte[] encPwd = new byte[16];
            // The stored password is masked with the hash of _UmeSerialNumber, and
            // VerifyUserPassword unmasks it with the same hash. Password is 16 bytes from
            // GenerateUserPassword, so encPwd is fully covered.
            byte[] fakePwd = ExCrypto.ComputeHash(System.BitConverter.GetBytes(_UmeSerialNumber));

            /// Copy the encrypted password into dstStream
            for (int index = 0; index < dataInThread.Password.Length; index++)
              encPwd[index] = (byte)(dataInThread.Password[index] ^ fakePwd[index]);
            dstStream.Write(encPwd, 0, encPwd.Length);
          }

          // Password and PublicKey are either both set or both null, since only the password
          // overload fills them.
          if (dataInThread.Password != null)
            WriteCryptoStream(dstStream, dataInThread.Password, dataInThread.ReadOnly);
          else
            WritePlainStream(dstStream, dataInThread.ReadOnly);
        }
      }
      catch (Exception exc)
      {
        EventLogger.WriteEntry(ContentManager.Configuration.AppConfig.Title,
          "Message:\r\n" + exc.Message + "\r\nStackTrace:\r\n" + exc.StackTrace);
        dataInThread.Result = false;
      }
      finally
      {
        WaitForm.CloseIt();
      }
    }

    private static void WriteCryptoStream(FileStream srcStream, byte[] password, bool readOnly)
    {
      // The body goes to a temporary file first because the hash of the plain body must come
      // before it in the file, and a CryptoStream cannot be rewound to patch the hash in
      // afterwards. DeleteOnClose removes the temporary file when this block ends.
      using (var tmpStream = new FileStream(Path.GetTempFileName(),
        FileMode.Create,
        FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose))
      {
        /// Write auxiliary information
        WriteFileInformationHeader(tmpStream, readOnly);

        /// Write packages
        WriteDirectories(tmpStream, DirectoriesManager.DirManager.Instance.WorkingDir);

        /// Write the information of fileSize, hash value into srcStream
        tmpStream.Position = 0L;
        // The hash covers the unencrypted body; DecryptFileStream decrypts before hashing to
        // compare.
        srcStream.Write(ExtendedCrypto.ExCrypto.ComputeHash(tmpStream), 0, 16);
        // Disposing the CryptoStream writes the final padded block and also closes srcStream, so
        // nothing can be written to the pack after this block.
        using (Stream encrStream = GenerateCryptoStream(srcStream, password))
        {
          tmpStream.Position = 0L;
          SafeUtils.CopyFromStreamToStream(tmpStream, encrStream);
        }
      }
    }

    private static void WritePlainStream(FileStream srcStream, bool readOnly)
    {
      long origStreamPos = srcStream.Position;
      // Placeholder for the hash, overwritten below once the body is complete. The hash is
      // computed from the byte after these 16 onwards.
      srcStream.Write(new byte[16], 0, 16);

      /// Write auxiliary information
      WriteFileInformationHeader(srcStream, readOnly);

      /// Write packages
      WriteDirectories(srcStream, DirectoriesManager.DirManager.Instance.WorkingDir);

      /// Write the information of fileSize, hash value into srcStream
      srcStream.Position = origStreamPos + 16;
      var val = ExCrypto.ComputeHash(srcStream);
      // Rewriting the hash requires a stream that can both seek and be read.
      srcStream.Position = origStreamPos;
      srcStream.Write(val, 0, 16);
    }

    /// <summary>
    /// Generate the user-specific password based on the input string.
    /// </summary>
    /// <param name="uPswdStr">User input password string</param>
    /// <param name="password">Encrypted 16 byte-length password generated 
    /// from uPswdStr</param>
    /// <param name="publicKey">12-byte key to be written into content pack</param>
    public static bool GenerateUserPassword(string uPswdStr,
      ref byte[] password, ref byte[] publicKey)
    {
      int srcByteIndex = 0;
      int dstByteIndex = 0;
      int shifting = 0;
      // Null or empty input returns false and leaves both ref arguments untouched.
      if (string.IsNullOrEmpty(uPswdStr))
        return false;

      /// Generate public key of 12 bytes
      publicKey = new byte[12];
      // A fresh random public key is drawn on every call, so saving with the same password twice
      // yields different passwords and different file keys.
      using (var randNum = new RNGCryptoServiceProvider())
        randNum.GetBytes(publicKey);
      byte[] _UserPassword = System.Text.Encoding.ASCII.GetBytes(uPswdStr);
      password = new byte[16];

      /// Generate the fake encryption password
      for (; srcByteIndex < 16; srcByteIndex++)
      {
        // Byte i of the result is character i of the password XOR a mixer byte. Characters past
        // the 16th are ignored, missing ones are padded with 0x17, and non-ASCII characters become
        // '?' under ASCII encoding. Example for "ab": result[1] = 'b' ^ low byte of
        // _DefaultColumnWidth, and result[2] = 0x17 ^ publicKey[1].
        byte tmpByte1 = (srcByteIndex < _UserPassword.Length ? _UserPassword[srcByteIndex] : (byte)0x17);
        byte tmpByte2 = 0;
        // Positions 1, 6, 9 and 14 take the four bytes of _DefaultColumnWidth, lowest byte first.
        // The other twelve positions consume publicKey[0..11] in order, which is why the public
        // key is exactly 12 bytes. VerifyUserPassword repeats this table and must stay in step
        // with it.
        switch (srcByteIndex)
        {
          case 1:
          case 6:
          case 9:
          case 14:
            tmpByte2 = (byte)((_DefaultColumnWidth >> (8 * shifting)) & 0xff);
            shifting++;
            break;
          default:
            tmpByte2 = publicKey[dstByteIndex++];
            break;
        }
        password[srcByteIndex] = (byte)(tmpByte1 ^ tmpByte2);
      }

      return true;
    }

    /// <summary>
    /// If the content file is specific to user, then the encryption key shall
    /// get from predefined user informatoin
    /// </summary>
    /// <param name="password">Encrypted password</param>
    public static Stream GenerateCryptoStream(Stream stream, byte[] password)
    {
      DESCryptoServiceProvider desCP = new DESCryptoServiceProvider();
      byte[] desKey = new byte[16];
      byte[] serNumHash = ExCrypto.ComputeHash(System.BitConverter.GetBytes(_RunningID));

      /// PasswordToUser = Password xor HashValue(runnerSerialNumber)
      int i = 0;
      // The 16 bytes of DES material are the password XOR the hash of _RunningID.
      // GeneratePlainStream derives them the same way, and the two must stay identical or saved
      // packs cannot be decrypted.
      for (; i < desKey.Length; i++) desKey[i] = (byte)(password[i] ^ serNumHash[i]);

      /// Convert the password into desKey and desIV specfic to DES-standard
      byte[] key = new byte[8];
      byte[] iv = new byte[8];
      // Even bytes form the 8-byte key and odd bytes the 8-byte IV: desKey[0] -> key[0], desKey[1]
      // -> iv[0], up to desKey[15] -> iv[7].
      for (int x = 0; x < desKey.Length; x++)
        if ((x & 0x01) == 0)
          key[x >> 1] = desKey[x];
        else
          iv[x >> 1] = desKey[x];

      // The DES Key setter throws CryptographicException for weak and semi-weak keys; during a
      // save that exception ends in the worker's catch.
      desCP.Key = key;
      desCP.IV = iv;
      return new CryptoStream(stream, desCP.CreateEncryptor(), CryptoStreamMode.Write);
    }

    /// <summary>
    /// Write the items about auxiliary information
    /// Format: This portion takes the content in xml format and converts it
    /// into base64 format
    ///   4 bytes : xml data length
    ///   N bytes : xml file content
    /// </summary>
    public static void WriteFileInformationHeader(Stream stream, bool readOnly)
    {
      XmlDocument doc = new XmlDocument();
      XmlElement xec = doc.CreateElement("ContentInfo");

      // ToBinary keeps the DateTimeKind together with the ticks.
      xec.AppendChild(doc.SimpleVariableToXmlElement("SaveDate", DateTime.UtcNow.ToBinary()));
      xec.AppendChild(doc.SimpleVariableToXmlElement("ReadOnly", readOnly));
      doc.AppendChild(xec);

      // The XML is saved as UTF-16 text and then Base64-encoded; ReadFileInformationHeader undoes
      // both steps in reverse order.
      StringWriter sw = new StringWriter();
      doc.Save(sw);
      // Convert the xml content into base64 format
      string fileInfo = Convert.ToBase64String(
        System.Text.Encoding.Unicode.GetBytes(sw.ToString()));

      // The prefix is the Base64 character count, which equals the byte count because Base64 text
      // is ASCII.
      stream.Write(BitConverter.GetBytes(fileInfo.Length), 0, 4);
      stream.Write(System.Text.Encoding.ASCII.GetBytes(fileInfo),
        0, fileInfo.Length);
    }

    /// <summary>
    /// Write the information about the directories containing the packaged files.
    /// The maximum level of directories could be infinity.
    /// 
    /// Format of written content
    ///     4 bytes (int type) : length of current directory name (StrLen)
    ///     StrLen bytes : current directory name
    ///     4 bytes (int type) : the directories is contained inside current directory (n)
    ///     n items : data of the sub-directories
    /// 
    /// </summary>
    public static void WriteDirectories(Stream stream, DirectoryInfo dir)
    {
      // Write current directory information
      string workDir = DirectoriesManager.DirManager.Instance.WorkingDir.FullName;
      // The working directory itself gets no name and a file count of 0, so its own files are
      // never packed.
      bool isWorkDir = dir.FullName.Equals(workDir, StringComparison.OrdinalIgnoreCase);
      if (!isWorkDir)
      {
        // If it is not the root directory, we shall pack all the files in current
        // directory.
        stream.WriteStringToStream(dir.Name);
        WriteFiles(stream, dir);
      }
      else
      {
        // If it is root directory, we shall not save any file to the
        // content pack file.
        stream.WriteUINTToStream(0);
      }

      // Write the information about sub-directories
      List<DirectoryInfo> filteredDirs = dir.GetDirectories().Aggregate(new List<DirectoryInfo>(),
                                          (seed, di) =>
                                            {
                                              // If it is root directory, we need all data in.
                                              if (isWorkDir) seed.Add(di);
                                              else
                                              // If it is the directory that is to be written into
                                              // the content pack, we shall store it whether it
                                              // is a dependency or not.
                                              if (GlobalInfo.Dict.Values.Any(attr =>
                                                  attr.InternalDependency.Any(dep => dep.Equals(
                                                    di.Name, StringComparison.OrdinalIgnoreCase))))
                                                seed.Add(di);
                                              // Under the root every subdirectory is kept. Below
                                              // it, only subdirectories whose name appears,
                                              // case-insensitively, in some InternalDependency
                                              // list are kept.
                                              return seed;
                                            });

      // Form and write the directories tree
      stream.WriteUINTToStream((uint)filteredDirs.Count);
      // The count written just before must equal the number of recursive entries, or the reader
      // loses its place.
      for (int i = 0; i < filteredDirs.Count; i++)
        WriteDirectories(stream, filteredDirs[i]);
    }

    /// <summary>
    /// Write the information about the files which will be packaged into content pack file.
    /// 
    /// Format of written content
    ///     4 bytes (int type) : total files in current directory (n)
    ///     1 byte (byte type) : length of current file name (n1)
    ///     n1 bytes : current file name
    ///     4 bytes (int type) : length of current file (n2)
    ///     n2 bytes : current file content
    /// </summary>
    public static void WriteFiles(Stream stream, DirectoryInfo dir)
    {
      byte[] buffer = new byte[16384];
      int readTotal = 0;
      int readThistime = 0;

      FileInfo[] files = dir.GetFiles();
      stream.WriteUINTToStream((uint)files.Length);
      // Per file: name, 4-byte length, then exactly that many bytes, copied in chunks of at most
      // 16 KiB.
      for (int fileIndex = 0; fileIndex < files.Length; fileIndex++)
      {
        stream.WriteStringToStream(files[fileIndex].Name);
        stream.WriteUINTToStream((uint)files[fileIndex].Length);
        using (FileStream tmpStream = File.Open(
          files[fileIndex].FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
          readTotal = 0;
          while (readTotal < files[fileIndex].Length)
          {
            readThistime = (int)Math.Min(buffer.Length, files[fileIndex].Length - readTotal);
            tmpStream.Read(buffer, 0, readThistime);
            stream.Write(buffer, 0, readThistime);
            readTotal += readThistime;
          }
        }
      }
    }
    #endregion

    #region File Open
    /// <summary>
    /// Default open routine
    /// </summary>
    /// <param name="srcFile">Source file to be opened</param>
    public static bool OpenContent(FileInfo srcFile)
    {
      WaitForm waitForm = null;
      try
      {
        waitForm = new WaitForm()
        {
          Message = Resources.g_strOpeningPleaseWait,
          Owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null
        };
        OpenThreadData threadData = new OpenThreadData
          {
            File = srcFile,
            CultInfo = CultureInfo.CurrentCulture
          };
        ThreadPool.QueueUserWorkItem(OpenContent_WaitCallback, threadData);
        waitForm.ShowDialog();
        return threadData.Result;
      }
      catch (Exception exc)
      {
        EventLog.WriteEntry(ContentManager.Configuration.AppConfig.Title,
          "Message:\r\n" + exc.Message + "\r\nStackTrace:\r\n" + exc.StackTrace, EventLogEntryType.Error);

        return false;
      }
      finally
      {
        if (waitForm != null)
        {
          waitForm.Dispose();
          waitForm = null;
        }
      }
    }

    /// <summary>
    /// Defines routine to open file with password
    /// </summary>
    /// <param name="srcFile">Source file to be opened</param>
    /// <param name="encrypted">Tells if source file is encrypted</param>
    /// <param name="readOnly">Tells if source file is readonly</param>
    /// <param name="errMsg">Holds information about error that occurs</param>
    public static bool OpenContent(FileInfo srcFile, out bool encrypted, out bool readOnly, out string errMsg)
    {
      readOnly = false;
      encrypted = false;
      errMsg = string.Empty;
      WaitForm waitForm = null;
      try
      {
        waitForm = new WaitForm()
        {
          Message = Resources.g_strOpeningPleaseWait,
          Owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null
        };
        OpenThreadData threadData = new OpenThreadData
          {
            File = srcFile, 
            CultInfo = CultureInfo.CreateSpecificCulture(ContentManager.Configuration.Properties.Settings.Default.UILanguage)
          };
        ThreadPool.QueueUserWorkItem(OpenContent_WaitCallback, threadData);
        waitForm.ShowDialog();
        // The out values are copied from threadData only after the worker has closed the wait
        // form.
        errMsg = threadData.ErrMsg;
        readOnly = threadData.ReadOnly;
        encrypted = threadData.Encrypted;
        return threadData.Result;
      }
      catch (Exception exc)
      {
        EventLog.WriteEntry(ContentManager.Configuration.AppConfig.Title,
          "Message:\r\n" + exc.Message + "\r\nStackTrace:\r\n" + exc.StackTrace, EventLogEntryType.Error);
        
        return false;
      }
      finally
      {
        if (waitForm != null)
        {
          waitForm.Dispose();
          waitForm = null;
        }
      }
    }

    private static void OpenContent_WaitCallback(object threadData)
    {
      OpenThreadData dataInThread = null;

      try
      {
        if (threadData == null) return;
        dataInThread = threadData as OpenThreadData;
        if (dataInThread == null) return;
        var cultInfo = dataInThread.CultInfo;
        if (cultInfo != null)
          Thread.CurrentThread.CurrentUICulture = cultInfo;
        if (Thread.CurrentThread.Name == null)
          Thread.CurrentThread.Name = "Open Content/ Report Pack";
      }
      catch (Exception exc)
      {
        EventLogger.WriteEntry(AppConfig.Title, exc);
      }
      
      try
      {
        using (FileStream srcStream = new FileStream(dataInThread.File.FullName,
         FileMode.Open, FileAccess.Read, FileShare.Read))
        {
          byte[] buffer = new byte[SIGNATURE.Length];
          srcStream.Read(buffer, 0, buffer.Length);
          string sig = System.Text.Encoding.ASCII.GetString(buffer);
          // Both signatures have the length of SIGNATURE, so one read tells them apart; saving
          // always writes the new one.
          if (sig != NEW_CONTENT_PACK_SIG && sig != OLD_CONTENT_PACK_SIG)
          {
            // This is not a Content-Pack
            dataInThread.Result = false;
            dataInThread.ErrMsg = Resources.g_strGivenFileNotCPack;
            return;
          }

          bool readOnly = false;
          bool encrypted = false;
          // For the new signature the returned stream is already past the header, the hash check
          // and the file-information block. Old-signature packs have none of these, and their
          // directory tree starts right after the signature.
          using (Stream stream = sig == NEW_CONTENT_PACK_SIG ?
            DecryptFileStream(srcStream, out encrypted, out readOnly) : srcStream)
          {
            // First reset working directory, when working directory is processed, it
            // will be complete restored
            DirectoriesManager.DirManager.Instance.Reset();
            // For new-format packs Reset runs only after the hash check, so a pack with a bad hash
            // leaves the working directory untouched; exceptions inside RestoreDirectory come
            // after Reset. Passing true skips the root's file list, which the writer leaves at 0.
            RestoreDirectory(stream, DirectoriesManager.DirManager.Instance.WorkingDir.FullName, true);
          }

          // For upgrading we shall invoke this routine.
          Common.LinkIntDirs(DirectoriesManager.DirManager.Instance.WorkingDir, false);

          dataInThread.ReadOnly = readOnly;
          dataInThread.Encrypted = encrypted;
        }
      }
      catch (Exception genExc)
      {
        EventLogger.WriteEntry(ContentManager.Configuration.AppConfig.Title, genExc);
        if (dataInThread != null)
        {
          dataInThread.Result = false;
          dataInThread.ErrMsg = genExc.Message;
        }
      }
      finally
      {
        WaitForm.CloseIt();
      }
    }

    /// <summary>
    /// If the content file is specific to user, then the decrypted key shall
    /// get from predefined user informatoin
    /// </summary>
    /// <param name="passwordToUse">Decrypted password</param>
    public static Stream GeneratePlainStream(Stream _Stream, byte[] passwordToUse)
    {
      DESCryptoServiceProvider desCP = new DESCryptoServiceProvider();
      byte[] desKey = new byte[16];
      byte[] serNumHash = ExtendedCrypto.ExCrypto.ComputeHash(System.BitConverter.GetBytes(_RunningID));

      /// PasswordToUser = Password xor HashValue(runnerSerialNumber)
      int i = 0;
      for (; i < desKey.Length; i++)
        desKey[i] = (byte)(passwordToUse[i] ^ serNumHash[i]);

      /// Convert the password into desKey and desIV specfic to DES-standard
      byte[] key = new byte[8];
      byte[] iv = new byte[8];
      for (int x = 0; x < desKey.Length; x++)
        if ((x & 0x01) == 0)
          key[x >> 1] = desKey[x];
        else
          iv[x >> 1] = desKey[x];

      desCP.Key = key;
      desCP.IV = iv;
      return new CryptoStream(_Stream, desCP.CreateDecryptor(), CryptoStreamMode.Read);
    }

    /// <summary>
    /// Read the items about auxiliary information
    /// Format: This portion takes the content in xml format and converts it
    /// into base64 format
    ///   4 bytes : xml data length
    ///   N bytes : xml file content
    /// </summary>
    public static XmlDocument ReadFileInformationHeader(Stream stream)
    {
      byte[] sizeBuffer = new byte[4];
      stream.Read(sizeBuffer, 0, 4);
      int fileInfoSize = BitConverter.ToInt32(sizeBuffer, 0);
      byte[] fileBuffer = new byte[fileInfoSize];
      stream.Read(fileBuffer, 0, fileInfoSize);
      string encodedFile = System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(
        System.Text.Encoding.ASCII.GetString(fileBuffer)));
      XmlDocument doc = new XmlDocument();
      // With no resolver, external entities and DTDs are not fetched while loading.
      doc.XmlResolver = null;
      doc.LoadXml(encodedFile);
      return doc;
    }

    /// <summary>
    /// By given password as a string, this routine shall generate a decrypted userPassword
    /// </summary>
    /// <param name="password">Holds encrypted password information</param>
    /// <param name="fileProtected">Set to true once the password has been verified</param>
    /// <param name="outPassword">The password that user has entered to</param>
    /// <param name="stream">File stream</param>
    public static bool VerifyUserPassword(ref byte[] password, ref bool fileProtected, out string outPassword, Stream stream)
    {
      outPassword = string.Empty;
      using (PasswordAsker pswdAsker = new PasswordAsker(true))
      {
        if (DialogResult.Cancel == pswdAsker.ShowDialog()) return false;
        outPassword = pswdAsker.SelectedPassword;
      }

      byte[] publicKey = new byte[12];
      byte[] fileKeyInfo = new byte[16];
      // Reads the 12-byte public key and the 16-byte masked password written after the flag byte.
      stream.Read(publicKey, 0, 12);
      stream.Read(fileKeyInfo, 0, 16);
      byte[] _UserPassword = System.Text.Encoding.ASCII.GetBytes(outPassword);
      byte[] fakePassword = ExCrypto.ComputeHash(System.BitConverter.GetBytes(_UmeSerialNumber));

      // (fileKeyInfo[i] xor fakePassword[i]) == (_UserPassword[i] xor key[i])
      password = new byte[16];
      int srcByteIndex = 0;
      int dstByteIndex = 0;
      int shifting = 0;
      for (; srcByteIndex < 16; srcByteIndex++)
      {
        byte tmpByte1 = (srcByteIndex < _UserPassword.Length ? _UserPassword[srcByteIndex] : (byte)0x17);
        byte tmpByte2 = 0;
        switch (srcByteIndex)
        {
          case 1:
          case 6:
          case 9:
          case 14:
            tmpByte2 = (byte)(((_DefaultColumnWidth >> (8 * shifting)) & 0xff));
            shifting++;
            break;
          default:
            tmpByte2 = publicKey[dstByteIndex++];
            break;
        }
        // Rebuilds the byte that GenerateUserPassword would have produced at this position from
        // the typed password, and compares it with the stored byte once the serial-number mask is
        // removed. The first mismatch leads into the recovery dialog below. Bytes already written
        // to password are then overwritten there.
        if ((fileKeyInfo[srcByteIndex] ^ fakePassword[srcByteIndex]) != (tmpByte1 ^ tmpByte2))
        {
          // Decode the password to see if they are consitent
          // PublicKey xor PublicKey[i+1] to yield encrypted password
          // use yield encrypted password to derive decrypted password
          byte[] encrPassword = new byte[6];
          // The six recovery bytes are XORs of adjacent public-key pairs: encrPassword[0] =
          // publicKey[0] ^ publicKey[1], up to encrPassword[5] = publicKey[10] ^ publicKey[11].
          for (int idIndex = 0; idIndex < 12; idIndex += 2)
            encrPassword[idIndex >> 1] = (byte)(publicKey[idIndex] ^ publicKey[idIndex + 1]);

          byte[] decrPassword;
          bool isValidPassword = false;
          do
          {
            using (var clientDialog = new InvalidPasswordForm(encrPassword, !isValidPassword))
            {
              if (DialogResult.Cancel == clientDialog.ShowDialog())
                return false;
              decrPassword = clientDialog.ReturnedKey;
            }

            byte[] tmpKey = new byte[6];
            // (index * 7) % 16 picks hash bytes 0, 7, 14, 5, 12 and 3 for index 0 to 5.
            for (int index = 0; index < 6; index++)
              tmpKey[index] = (byte)(encrPassword[index] ^ fakePassword[(index * 7) % 16]);

            var finalKey = ExCrypto.ComputeHash(tmpKey);
            // The returned key must be exactly 8 bytes, and byte k must equal finalKey[2k] ^
            // finalKey[2k+1], so finalKey needs at least 16 bytes. Any other length or a mismatch
            // shows the dialog again until it matches or is cancelled.
            isValidPassword = (decrPassword.Length == 8);
            for (int index = 0; index < 16 && isValidPassword != false; index += 2)
            {
              if ((finalKey[index] ^ finalKey[index + 1]) != decrPassword[index >> 1])
                isValidPassword = false;
            }
          } while (!isValidPassword);

          // Once the user has entered correct password, the original password will
          // be yielded with final key
          for (int i = 0; i < 16; i++)
            password[i] = (byte)(fileKeyInfo[i] ^ fakePassword[i]);

          break;
        }
        else password[srcByteIndex] = (byte)(tmpByte1 ^ tmpByte2);
      }
      // Set on both the matching and the recovery path; DecryptFileStream passes its encrypted
      // flag here.
      fileProtected = true;
      return true;
    }

    private static Stream DecryptFileStream(FileStream srcStream, out bool encrypted, out bool readOnly)
    {
      readOnly = false;
      encrypted = false;
      byte[] formatBuffer = new byte[4];
      srcStream.Read(formatBuffer, 0, 4);
      int fileFormat = BitConverter.ToInt32(formatBuffer, 0);

      // Older or equal versions are accepted; only newer ones are refused.
      if (fileFormat > CURRENT_CONTENT_PACK_FORMAT_VERSION)
      {
        // Format is wrong
        throw new Exception(Resources.g_strUnsupportedFileVersion);
      }

      byte[] password = null;
      if (srcStream.ReadByte() == 0x01)
      {
        // Also stores the typed password in UserPassword, which a later save without genPassword
        // or saveAs reuses.
        if (!VerifyUserPassword(ref password, ref encrypted, out UserPassword, srcStream))
          throw new Exception(Resources.g_strInvalidPassword);
      }
      else UserPassword = string.Empty;

      byte[] storedVal = new byte[16];
      srcStream.Read(storedVal, 0, 16);             // Read the hash value
      // The hash pass consumes the rest of the file, so the position after the stored hash is kept
      // to start over from.
      long origPosition = srcStream.Position;

      Stream currStream = (password != null) ? GeneratePlainStream(srcStream, password) : srcStream;
      var chkVal = ExtendedCrypto.ExCrypto.ComputeHash(currStream);

      for (var index = 0; index < storedVal.Length; index++)
        if (chkVal[index] != storedVal[index])
          throw new Exception(Resources.g_strFileIsCorrupted);

      // A CryptoStream cannot be rewound, so a fresh decrypting stream is built over the rewound
      // file. The first one is left undisposed, since disposing it would close srcStream.
      srcStream.Position = origPosition;
      currStream = (password != null) ? GeneratePlainStream(srcStream, password) : srcStream;

      // Restoring file informations
      XmlDocument doc = ReadFileInformationHeader(currStream);
      if (doc["ContentInfo"] != null)
      {
        if (doc["ContentInfo"]["ReadOnly"] != null)
        {
          // Missing ContentInfo or ReadOnly elements leave readOnly false; a present value that
          // bool.Parse does not accept throws.
          readOnly = bool.Parse(doc["ContentInfo"]["ReadOnly"].InnerText);
        }
      }

      return currStream;
    }

    private static void RestoreDirectory(Stream stream, string dstDir, bool isRoot)
    {
      // First, read all files
      ReadFiles(stream, dstDir, isRoot);

      uint dirCount = stream.RestoreUINTFromStream();
      for (uint index = 0; index < dirCount; index++)
      {
        string dirName = stream.RestoreStringFromStream();
        if (string.IsNullOrEmpty(dirName)) continue;
        string newDstDir = Path.Combine(dstDir, dirName);
        // Checked before any directory is created or any file is written below it.
        if (!IsInsideDirectory(newDstDir, DirectoriesManager.DirManager.Instance.WorkingDir.FullName))
          throw new Exception(Resources.g_strFileIsCorrupted);
        // When no name matches, FirstOrDefault yields a default pair and currType is the default
        // key.
        var currType = GlobalInfo.LookUp.FirstOrDefault(pair => pair.Value.Equals(dirName, 
            StringComparison.OrdinalIgnoreCase)).Key;

        // Known data and media directories are restored unless loading of their type is disabled.
        // In that case their own files are read past without being written.
        if(GlobalInfo.IsDataType(currType) || GlobalInfo.IsMediaType(currType))
        {
          // Processing data directories
          if (GlobalInfo.Dict[currType].IsLoadAllowed == false)
          {
            // Because we shall ingore the data, so we pass the content to the next level 
            // of loop.
            RestoreDirectory(stream, newDstDir, true);
            continue;
          }
        }
        else
        {
          // Other names are kept when listed in any InternalDependency or ExternalDependency,
          // case-insensitively.
          bool exists = GlobalInfo.Dict.Values.Any(val => val.InternalDependency.Any(
            ind => ind.Equals(dirName, StringComparison.OrdinalIgnoreCase)) || val.ExternalDependency.Any(
            exd => exd.Equals(dirName, StringComparison.OrdinalIgnoreCase)));

          if (!exists)
          {
            // A match in a Legacy list instead restores the directory under its current type name.
            // Names matching nothing have their files read past.
            currType = GlobalInfo.Dict.Where(pair => pair.Value.Legacy.Any(
              ind => ind.Equals(dirName, StringComparison.OrdinalIgnoreCase))).FirstOrDefault().Key;
            
            if (!GlobalInfo.IsDataType(currType) && !GlobalInfo.IsMediaType(currType))
            {
              // This directory is not programmed to handle. So we just skip its files.
              RestoreDirectory(stream, newDstDir, true);
              continue;
            }
            else
            {
              newDstDir = Path.Combine(dstDir, currType.ToString());
            }
          }
        }

        Directory.CreateDirectory(newDstDir);

        // Second, write all directories
        RestoreDirectory(stream, newDstDir, false);
      }
    }

    private static void ReadFiles(Stream stream, string dstDir, bool skip)
    {
      uint fileCount = stream.RestoreUINTFromStream();
      for (uint index = 0; index < fileCount; index++)
      {
        string fileName = stream.RestoreStringFromStream();
        uint fileSize = stream.RestoreUINTFromStream();

        if (!skip)
        {
          // OK skips this file's bytes and goes on; Cancel aborts the whole open with an
          // exception.
          if (!fileName.IsFileNameLegal())
          {
            // Add for setting to bypass this difficulty
            string msg = string.Format(Resources.g_strFailedToProcessFile, fileName)
              + "\n" + Resources.g_strIlligalFileName + "\n" + Resources.g_strBypass;
            DialogResult opt = MessageBox.Show(msg, AppConfig.Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (System.Windows.Forms.DialogResult.OK == opt) SkipBytes(stream, fileSize);
            else throw new Exception(Resources.g_strOperationAborted);
            continue;
          }
          string fileFullName = Path.Combine(dstDir, fileName);
          if (!IsInsideDirectory(fileFullName, DirectoriesManager.DirManager.Instance.WorkingDir.FullName))
            throw new Exception(Resources.g_strFileIsCorrupted);
          CreateFile(stream, fileSize, fileFullName);
        }
        else SkipBytes(stream, fileSize);
      }
    }

    /// <summary>
    /// Tells if the given path lies below the given base directory
    /// </summary>
    private static bool IsInsideDirectory(string path, string baseDir)
    {
      // The trailing separator keeps a sibling such as "work2" from passing for "work".
      // GetFullPath resolves ".." first, so "work\..\x" is rejected. The base directory itself
      // does not count as inside.
      string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
        + Path.DirectorySeparatorChar;
      return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Skip the given number of bytes, also on streams that can't seek
    /// </summary>
    private static void SkipBytes(Stream stream, uint count)
    {
      // Seeking only works on the plain file stream; a decrypting CryptoStream must be read
      // through. Reading stops early at end of stream.
      if (stream.CanSeek)
      {
        stream.Position += count;
        return;
      }
      byte[] buffer = new byte[16384];
      while (count > 0)
      {
        int read = stream.Read(buffer, 0, (int)Math.Min(count, buffer.Length));
        if (read <= 0) break;
        count -= (uint)read;
      }
    }

    /// <summary>
    /// Create the file
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="fileSize"></param>
    private static void CreateFile(Stream stream, uint fileSize, string fileFullName)
    {
      byte[] buffer = new byte[16384];
      uint readTotal = 0;
      uint readThistime = 0;
      // FileMode.Create overwrites an existing file, and a size of 0 leaves an empty file.
      using (FileStream outputFile = new FileStream(fileFullName,
        FileMode.Create, FileAccess.Write, FileShare.None))
      {
        while (readTotal < fileSize)
        {
          readThistime = (uint)Math.Min(fileSize - readTotal, buffer.Length);
          stream.Read(buffer, 0, (int)readThistime);
          outputFile.Write(buffer, 0, (int)readThistime);
          readTotal += readThistime;
        }
      }
    }
    #endregion
    #endregion

    #region Static Members
    /// <summary>
    /// Shared between open and save: DecryptFileStream and the password dialog set it, and the
    /// password save overload reads it.
    /// </summary>
    public static string UserPassword = String.Empty;
    /// <summary>
    /// These values feed the key and mask derivation; changing any of them makes existing protected
    /// packs unreadable.
    /// </summary>
    internal readonly static uint _DefaultColumnWidth = 0x1704E9B2;
    internal readonly static ulong _RunningID = 15816282725144392082ul;
    internal readonly static ulong _UmeSerialNumber = 14545161905424313663ul;
    /// <summary>
    /// Written into every save; OpenContent refuses packs with a higher number.
    /// </summary>
    public readonly static int CURRENT_CONTENT_PACK_FORMAT_VERSION = 1;
    /// <summary>
    /// Must hold the ASCII bytes of NEW_CONTENT_PACK_SIG, since the reader compares against that
    /// string.
    /// </summary>
    public readonly static byte[] SIGNATURE = new byte[] {
      (byte)'U',(byte)'M',(byte)'E',(byte)'C',(byte)'O',(byte)'N',(byte)'T',(byte)'E',(byte)'N',
      (byte)'T',(byte)'S',(byte)'T',(byte)'R',(byte)'G' };

    public readonly static string NEW_CONTENT_PACK_SIG = "UMECONTENTSTRG";
    public readonly static string OLD_CONTENT_PACK_SIG = "UMECONTENTPACK";
    #endregion
  }
}
