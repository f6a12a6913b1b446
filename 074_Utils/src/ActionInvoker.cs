/*
 * Compares FileInfo objects by their full path, so distinct instances for one path match in hashed
 * collections.
 */
namespace PRIRORA.UtilsLib
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Wrapper for a FileInfo Equality Comparer
    /// </summary>
    public class ActionInvoker : IEqualityComparer<FileInfo>
    {
        public bool Equals(FileInfo x, FileInfo y)
        {
            // Ordinal, case-sensitive match; a null argument throws.
            return x.FullName.Equals(y.FullName);
        }

        public int GetHashCode(FileInfo obj)
        {
            return obj.FullName.GetHashCode();
        }
    }
}
