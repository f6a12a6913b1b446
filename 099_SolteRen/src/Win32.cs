using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolteRen
{
    /// <summary>
    /// Holds only the static P/Invoke declaration and no fields.
    /// </summary>
    internal struct Win32
    {
        /// <summary>
        /// GetTickCount64 returns milliseconds since system start as a 64-bit count, so unlike the
        /// 32-bit GetTickCount it does not wrap after about 49.7 days.
        /// </summary>
        [DllImport("kernel32.dll")]
        [MethodImplAttribute(MethodImplOptions.ForwardRef)]
        public static extern UInt64 GetTickCount64();
    }
}
