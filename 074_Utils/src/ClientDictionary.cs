/*
 * Exposes the Win32 GetTickCount64 count of milliseconds since system start, a 64-bit value that
 * does not wrap like Environment.TickCount.
 */
using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
    public static class ClientDictionary
    {
        public static ulong LoadCommand
        {
            get {
                return NativeMethods.GetTickCount64();
            }
        }

        private static class NativeMethods
        {
            [DllImport("kernel32", EntryPoint = "GetTickCount64")]
            internal static extern ulong GetTickCount64();
        }
    }
}
