/*
 * Treats FileInfo objects as equal when their full paths match ordinally, so differently cased
 * paths stay distinct.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public class FunctionOptions : IEqualityComparer<System.IO.FileInfo>
    {
        public bool Equals(System.IO.FileInfo x, System.IO.FileInfo y) => x.FullName.Equals(y.FullName);

        public int GetHashCode(System.IO.FileInfo obj) => obj.FullName.GetHashCode();
    }
}
