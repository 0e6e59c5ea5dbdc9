/*
 * Builds, for a directory type, an action that copies that type's content from a source root into
 * a destination root, or returns null for a type it does not handle. The physical-extraction types
 * go straight to Common.MakePrimaryDir. The other handled types first copy matching top-level
 * files through CopyFileInRoot. The project, linkage and configuration types then call
 * Common.MakeAuxiliaryDirs, but only when that copy found files. Each returned lambda keeps the
 * type it was built for.
 */
using ContentManager.Configuration;
using System;
using System.IO;
using System.Linq;
using Utilities.EqualityComparer;

namespace DataProxy
{
    public static class ExtractStrategy
    {
        /// <summary>
        /// The bool argument reaches Common as link. For the button, report-property, template,
        /// icon and background types it is ignored. Any type not listed falls to default and gets
        /// null.
        /// </summary>
        public static Action<DirectoryInfo, DirectoryInfo, bool> Factory(GlobalTypes.eType type)
        {
            switch (type)
            {
                case GlobalTypes.eType.DirPhysicalExtraction_Data:
                case GlobalTypes.eType.DirPhysicalExtraction_Images:
                case GlobalTypes.eType.DirPhysicalExtraction_Video:
                case GlobalTypes.eType.DirPhysicalExtraction_Audio:
                    return new Action<DirectoryInfo, DirectoryInfo, bool>(
                        (srcRoot, dstRoot, link) =>
                        {
                            Common.MakePrimaryDir(srcRoot, dstRoot, type, link);
                        });
                case GlobalTypes.eType.DirButton:
                case GlobalTypes.eType.DirReportProperty:
                case GlobalTypes.eType.DirTemplate:
                case GlobalTypes.eType.DirDefaultIcons:
                case GlobalTypes.eType.DirDefaultBackground:
                    return new Action<DirectoryInfo, DirectoryInfo, bool>(
                        (srcRoot, dstRoot, link) =>
                        {
                            CopyFileInRoot(srcRoot, dstRoot, type);
                        });
                case GlobalTypes.eType.DirDefaultProjects:
                case GlobalTypes.eType.DirDefaultLinkages:
                    return new Action<DirectoryInfo, DirectoryInfo, bool>(
                        (srcRoot, dstRoot, link) =>
                        {
                            if (CopyFileInRoot(srcRoot, dstRoot, type))
                            {
                                Common.MakeAuxiliaryDirs(srcRoot, dstRoot, type, link);
                            }
                        });
                case GlobalTypes.eType.Configuration:
                    return new Action<DirectoryInfo, DirectoryInfo, bool>(
                        (srcRoot, dstRoot, link) =>
                        {
                            if (CopyFileInRoot(srcRoot, dstRoot, type))
                            {
                                Common.MakeAuxiliaryDirs(srcRoot, dstRoot, type, link);
                            }
                        });

                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Returns false, copying nothing, when either folder is null or the source is missing. It
        /// also returns false when no top-level file matches the type's extensions. Otherwise it
        /// copies every match into a subfolder named after the type and returns true.
        /// </summary>
        private static bool CopyFileInRoot(DirectoryInfo src, DirectoryInfo dst, GlobalTypes.eType type)
        {
            if (src != null && dst != null && src.Exists)
            {
                // The destination root is created even when no files match, but the type subfolder
                // is created only when there is something to copy.
                dst.Create();
                var exts = FileExts.GetSupportedExt(type);
                // Each extension becomes a pattern such as "*.ext". The results of all patterns
                // are merged, and FileInfoComparer then drops duplicates, such as a file matched
                // by two patterns.
                var files = exts.Aggregate(new System.Collections.Generic.List<FileInfo>(), (lst, ext) => { lst.AddRange(src.GetFiles("*" + ext, SearchOption.TopDirectoryOnly)); return lst; }).
                    Distinct(new FileInfoComparer()).ToList();
                if (files.Count == 0)
                    return false;
                // For example, type DirTemplate and destination D:\out give D:\out\DirTemplate.
                DirectoryInfo di = new DirectoryInfo(Path.Combine(dst.FullName, type.ToString()));
                di.Create();
                foreach (var file in files)
                {
                    // Copying overwrites an existing file with the same name.
                    file.CopyTo(Path.Combine(di.FullName, file.Name), true);
                }
                return true;
            }
            return false;
        }
    }
}
