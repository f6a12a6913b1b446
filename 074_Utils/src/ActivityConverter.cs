/*
 * Treats FileInfo objects as equal when their FullName strings match exactly, letter case
 * included, and hashes that same string.
 */
using System.Collections.Generic;
using System.IO;

namespace PRIRORA.UtilsLib
{
    public class ActivityConverter : IEqualityComparer<FileInfo>
    {

        public bool Equals(FileInfo x, FileInfo y)
        {
            return x.FullName.Equals(y.FullName);
        }

        public int GetHashCode(FileInfo obj)
        {
            return obj.FullName.GetHashCode();
        }
    }
}
