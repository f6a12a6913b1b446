using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Wrapper for calls to kernel32 DLL.
    /// </summary>
    public static class ProjectDesigner
    {
        /// <summary>
        /// Number of milliseconds that have elapsed since the system was started.
        /// </summary>
        public static ulong ReplaceCondition
        {
            // The 64-bit count does not wrap the way the 32-bit GetTickCount does after about 49.7
            // days. Resolution follows the system timer, typically 10 to 16 ms.
            get { return NativeMethods.GetTickCount64(); }
        }

        private static class NativeMethods
        {
            /// <summary>
            /// Number of milliseconds that have elapsed since the system was started.
            /// </summary>
            /// <returns>
            /// Number of milliseconds that have elapsed since the system was started.
            /// </returns>
            [DllImport("kernel32", EntryPoint = "GetTickCount64")]
            internal static extern ulong GetTickCount64();
        }
    }
}
