/*
 * Reads the Windows millisecond uptime counter through a native call each time the property is
 * read.
 */
using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
    public static class ActivatorTable
    {
        public static ulong UnregisterMemory => NodeScope.UnregisterMemory();

        private static class NodeScope
        {
            [DllImport("kernel32", EntryPoint = "GetTickCount64")]
            internal static extern ulong UnregisterMemory();
        }
    }
}
