/*
 * Declares two opaque value types marked as native C++ classes, each fixed at 8 bytes and holding
 * one private Int64 field with no other members.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace msclr
{
    namespace interop
    {
        namespace details
        {            
            /// <summary>
            /// Size = 8 matches the single Int64 field exactly, so the layout has no extra reserved
            /// bytes.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size = 8)]
            unsafe struct InteropHandleBlock
            {
                private System.Int64 ZZZ;
            }
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size = 8)]
            unsafe struct InteropPinBlock
            {
                private System.Int64 ZZZ;
            }
        }
    }
}
