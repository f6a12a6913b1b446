/*
 * Declares five opaque value types marked as native C++ classes, each fixed at 24 bytes by
 * StructLayout while holding a single 8-byte field.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace std
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    unsafe struct exception
    {
        /// <summary>
        /// This field covers only 8 of the 24 bytes; the other 16 are reserved by Size and have no
        /// named member, so code cannot reach them through fields.
        /// </summary>
        private System.Int64 ZZZ;
    }
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    unsafe struct bad_alloc
    {
        private System.Int64 ZZZ;
    }
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    unsafe struct bad_array_new_length
    {
        private System.Int64 ZZZ;
    }
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    unsafe struct bad_cast
    {
        private System.Int64 ZZZ;
    }
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    unsafe struct bad_weak_ptr
    {
        private System.Int64 ZZZ;
    }

}
