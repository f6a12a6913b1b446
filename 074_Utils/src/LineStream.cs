/*
 * Compares FileInfo objects by full path with ordinal, case-sensitive string equality, so paths
 * that differ only in case are unequal.
 */
using System.Collections.Generic;
using System.IO;

namespace PRIRORA.UtilsLib
{
    public class LineStream : IEqualityComparer<FileInfo>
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
