/*
 * Declares an opaque 8-byte value type marked as a native C++ class, holding one private 64-bit
 * field.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace b
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    unsafe struct LanguageSupport
    {
        private System.Int64 ZZZ;
    }
}
