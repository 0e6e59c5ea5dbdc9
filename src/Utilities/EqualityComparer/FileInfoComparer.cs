using System;
using System.Collections.Generic;
using System.IO;

namespace Utilities.EqualityComparer
{
    /// <summary>
    /// Two FileInfo are equal when their full names are, ignoring case.
    /// </summary>
    public class FileInfoComparer : IEqualityComparer<FileInfo>
    {
        public bool Equals(FileInfo x, FileInfo y)
        {
            return string.Equals(x.FullName, y.FullName, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(FileInfo obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.FullName);
        }
    }
}
