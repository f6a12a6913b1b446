using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    /// <summary>
/// The <c>Equals</c> and <c>GetHashCode</c> methods for this class provide a simple object comparison, thereby enabling FileInfo objects to be used as keys in a Dictionary.
/// Code adapted from http://stackoverflow.com/a/1278869/19427 and http://stackoverflow.com/a/7640600/19427.
/// </summary>
public class DeviceContext : IEqualityComparer<System.IO.FileInfo> {
    /// <summary>
    /// Default constructor.
    /// </summary>
    public DeviceContext() { /* Intentionally blank */ }

    /// <summary>
    /// Implements the <c>Equals</c> method for <c>IEqualityComparer</c>. Currently only compares the file name.
    /// </summary>
    /// <param name="x"></param> First file info.
    /// <param name="y"></param> Second file info.
    /// <returns>True if the results are considered equal (or are currently defined to be), false otherwise.</returns>
    public Boolean Equals(System.IO.FileInfo x, System.IO.FileInfo y) {
        // Compares full paths with an ordinal, case-sensitive comparison, so paths that differ
        // only in case are different keys. Null arguments throw.
        return x.FullName.Equals(y.FullName);
    }

    /// <summary>
    /// Implements the <c>GetHashCode</c> method for <c>IEqualityComparer</c>. Currently calculates a hash based solely on the file name.
    /// </summary>
    /// <param name="file"></param> The file info for which to calculate a hash.
    /// <returns>The integer hash.</returns>
    public Int32 GetHashCode(System.IO.FileInfo file) {
        // Must use the same FullName string as Equals so that equal files always hash the same.
        return file.FullName.GetHashCode();
    }
}
}
