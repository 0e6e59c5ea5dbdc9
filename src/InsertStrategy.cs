/*
 * Builds file-copy actions for content types. Factory picks an action by type and returns a
 * delegate that captures that type; it returns null for any type it does not list. Each action
 * takes a source root, a destination root and an optional base file name, and reads from the
 * subdirectory of the source root named after the type. Depending on the type, the action
 * deep-copies that subdirectory, copies matching files flat into the destination root, also copies
 * any missing dependency directories, or copies a report's files and puts its .png images in their
 * own subfolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace DataProxy
{
	/// <summary>
	/// Inserting actions associated with specific browser types
	/// </summary>
	public static class InsertStrategy
	{
		/// <summary>
		/// Callers must check for null, since types not listed here fall to the default case. The
		/// lambdas capture type, so each returned action stays bound to the type it was built for.
		/// </summary>
		public static Action<DirectoryInfo, DirectoryInfo, string> Factory(ContentManager.Configuration.GlobalTypes.eType type)
		{
			switch (type)
			{
				//Static Html copy whole directory as is
				case (ContentManager.Configuration.GlobalTypes.eType.Html):
				case (ContentManager.Configuration.GlobalTypes.eType.Call):
				case (ContentManager.Configuration.GlobalTypes.eType.SendMail):
				case (ContentManager.Configuration.GlobalTypes.eType.Support):
				{
					// fileNameWithoutExt is ignored here, and the bool returned by
					// CopyFilesIntoDirs is discarded.
					return (srcRoot, dstRoot, fileNameWithoutExt) => 
					{
						CopyFilesIntoDirs(srcRoot, dstRoot, type);
					};
				}

				//Flat files copy single file
				case (ContentManager.Configuration.GlobalTypes.eType.Text):
				case (ContentManager.Configuration.GlobalTypes.eType.Image):
				case (ContentManager.Configuration.GlobalTypes.eType.Video):
				case (ContentManager.Configuration.GlobalTypes.eType.Audio):
				case (ContentManager.Configuration.GlobalTypes.eType.Url):
				{
					// When a base name is given, files are renamed: with "intro", a.jpg becomes
					// <dstRoot>\intro.jpg.
					return (srcRoot, dstRoot, fileNameWithoutExt) =>
					{
						CopyFileIntoRoot(srcRoot, dstRoot, fileNameWithoutExt, type);
					};
				}

				//files with external dependencies
				case ContentManager.Configuration.GlobalTypes.eType.FlashHtml:
				case ContentManager.Configuration.GlobalTypes.eType.Report:
				{
					return new Action<DirectoryInfo, DirectoryInfo, string>((srcRoot, dstRoot, fileNameWithoutExt) =>
					{
						CopyFileIntoRoot(srcRoot, dstRoot, fileNameWithoutExt, type);
						// The dependency directory names come from GlobalInfo.Dict[type]. A
						// directory that already exists at the destination is skipped rather than
						// refreshed.
						foreach (var externalDependency in ContentManager.Configuration.GlobalInfo.Dict[type].ExternalDependency)
						{
							var tmpDir = new DirectoryInfo(Path.Combine(dstRoot.FullName, externalDependency));
							if (tmpDir.Exists == false)
							{
								Common.DeepCopyDir(new DirectoryInfo(Path.Combine(srcRoot.FullName, externalDependency)), tmpDir); 
							}
						}
					});
				}
				//Copy all files in report dir
				case ContentManager.Configuration.GlobalTypes.eType.Report2:
				{
					return new Action<DirectoryInfo, DirectoryInfo, string>((srcRoot, dstRoot, fileNameWithoutExt) =>
				    {
						if (!srcRoot.Exists)
						{
							return;
						}

						// Only the top-level files of <srcRoot>\<type> are copied, and its
						// subdirectories are not.
						DirectoryInfo srcReportSubDir = new DirectoryInfo(Path.Combine(srcRoot.FullName, type.ToString()));
						if (srcReportSubDir.Exists)
						{
							FileInfo[] allSrcReportFile = srcReportSubDir.GetFiles();
							for (int i = 0; i < allSrcReportFile.Length; i++)
							{
								if (allSrcReportFile[i] != null)
								{
									string dstFile = Path.Combine(dstRoot.FullName, allSrcReportFile[i].Name);

									//Additional case: to store images in specific Images\Report\
								    if (allSrcReportFile[i].Extension.Equals(".png", StringComparison.OrdinalIgnoreCase))
									{
										// For example, logo.png ends up in
										// <dstRoot>\Report2\logo.png instead of the root.
										dstFile = Path.Combine(Path.Combine(dstRoot.FullName, type.ToString()), allSrcReportFile[i].Name);
								        // CopyFileIntoSubDir creates <dstRoot>\<type> first, since
								        // File.Copy does not create missing directories.
								        CopyFileIntoSubDir(dstRoot.FullName, type.ToString(), allSrcReportFile[i].FullName, dstFile, true);
								    }
								    else
								    {
								        // An existing file with the same name is overwritten. A
								        // copy failure only returns false, which is not checked
								        // here.
								        CopyFile(allSrcReportFile[i].FullName, dstFile, true);
								        //report.html - alter logo link
								        //since we are now storing those images under \Images\Report\
								        if (allSrcReportFile[i].Extension.ToLower() == ".htm" || allSrcReportFile[i].Extension.ToLower() == ".html")
								        {
								            // If reading or rewriting throws, the exception is
								            // swallowed and the file at dstFile is left as it is.
								            try
								            {
								                // The rewrite reads and writes the copy in dstRoot,
								                // not the source file.
								                string contents = ReportManager.ReportMgr.AlterLogoPath(type.ToString(), System.IO.File.ReadAllText(dstFile));
								                Utilities.Extensions.ExFiles.ToFile(dstFile, contents);
								            }
								            catch
								            {
								            }
								        }
								    }
								}
							}
						}
					});
				}

				default:
					break;
			}
			return null;
		}

		/// <summary>
		/// Returns false and copies nothing when srcRoot or &lt;srcRoot&gt;\&lt;type&gt; is
		/// missing, or when that subdirectory has neither files nor subdirectories. Returns true
		/// after DeepCopyDir.
		/// </summary>
		static bool CopyFilesIntoDirs(DirectoryInfo srcRoot, DirectoryInfo dstRoot, ContentManager.Configuration.GlobalTypes.eType type)
		{
			if (!srcRoot.Exists)
			{
				return false;
			}
			DirectoryInfo srcSubDir = new DirectoryInfo(Path.Combine(srcRoot.FullName, type.ToString()));
			if (srcSubDir.Exists)
			{
				// An empty source subdirectory is treated the same as a missing one.
				if (0 < srcSubDir.GetFiles().Length || 0 < srcSubDir.GetDirectories().Length)
				{
					Common.DeepCopyDir(srcSubDir, new DirectoryInfo(Path.Combine(dstRoot.FullName, type.ToString())));
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Copies only files whose extension appears in GetSupportedExt(type), compared ignoring
		/// case. Nothing happens if the source root or the type subdirectory is missing.
		/// </summary>
		static void CopyFileIntoRoot(DirectoryInfo srcRoot, DirectoryInfo dstRoot, string fileNameWithoutExt, ContentManager.Configuration.GlobalTypes.eType type)
		{
			if (!srcRoot.Exists)
			{
				return;
			}
			DirectoryInfo srcSubDir = new DirectoryInfo(Path.Combine(srcRoot.FullName, type.ToString()));

			if (srcSubDir.Exists)
			{
				var exts = 	ContentManager.Configuration.FileExts.GetSupportedExt(type);
				// Aggregate acts as a filter here, adding each matching file to one shared list.
				var fileList = srcSubDir.GetFiles().Aggregate(new List<FileInfo>(), (lst, currFile) =>
				{
					if (exts.Any(ext => ext.Equals(currFile.Extension, StringComparison.OrdinalIgnoreCase)))
						lst.Add(currFile);

					return lst;
				});

				foreach (var fInfo in fileList)
				{
					// With a base name, two matching files that have the same extension map to the
					// same destination, so the one copied later overwrites the earlier.
					string dstFile = Path.Combine(dstRoot.FullName, string.IsNullOrEmpty(fileNameWithoutExt) ? fInfo.Name : fileNameWithoutExt + fInfo.Extension);
					CopyFile(fInfo.FullName, dstFile, true);
				}
			}
		}

		/// <summary>
		/// Any exception from File.Copy, such as a missing source or destination directory or a
		/// locked file, gives false instead of propagating.
		/// </summary>
		static bool CopyFile(string srcFile, string dstFile, bool overwrite)
		{
			try
			{
				System.IO.File.Copy(srcFile, dstFile, overwrite);
			}
			catch
			{
				return false;
			}
			return true;
		}

		static bool CopyFileIntoSubDir(string dirFullName, string subDirName, string srcFile, string dstFile, bool overwrite)
		{
			var targetDir = new DirectoryInfo(System.IO.Path.Combine(dirFullName, subDirName));
			// Create does nothing if the directory already exists, so calling this again is
			// harmless.
			targetDir.Create();
			return CopyFile(srcFile, dstFile, overwrite);
		}
	}
}
