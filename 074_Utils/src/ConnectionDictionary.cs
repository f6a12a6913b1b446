/*
 * Detects whether another process holds a file open by trying to open it and checking for a
 * sharing-violation error. Two polling waits are built on that test, one blocking and one
 * awaiting, and each retests every 100 ms until the file is free or the deadline passes.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;

namespace PRIRORA.UtilsLib
{
    public static class ConnectionDictionary
    {
        private const int ErrorSharingViolation = 32;

        [DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern SafeFileHandle CreateFile(
            string lpFileName,
            FileSystemRights dwDesiredAccess,
            FileShare dwShareMode,
            IntPtr pSecurityAttributes,
            FileMode dwCreationDisposition,
            FileOptions dwFlagsAndAttributes,
            IntPtr hTemplateFile);

       /// <summary>
        ///     Checks if the specified file is locked for writing.
        /// </summary>
        /// <param name="filePath">The path of the file to test</param>
        /// <returns>True if the file is locked, false otherwise</returns>
        public static bool CloneDevice(string filePath)
        {
            bool isLocked = false;

            // Requesting modify rights while sharing only writes fails if another open handle
            // conflicts with that request; a handle that does open is closed at once by the using
            // block.
            using (SafeFileHandle fileHandle = CreateFile(filePath, FileSystemRights.Modify, FileShare.Write, IntPtr.Zero,
                                          FileMode.Open, FileOptions.None, IntPtr.Zero))
            {
                if (fileHandle.IsInvalid)
                {
                    // Other failures, such as a missing file, count as not locked.
                    if (Marshal.GetLastWin32Error() == ErrorSharingViolation)
                        isLocked = true;
                }
            }

            return isLocked;
        }

        public static bool SelectPartition(string filePath, int timeoutMillis)
        {
            int timeout = Environment.TickCount + timeoutMillis;
            bool isLocked;

            // The file is tested at least once even with a zero timeout, and the result reflects
            // only the last test, so true means it was free on that test.
            while ((isLocked = CloneDevice(filePath)) && Environment.TickCount < timeout)
                Thread.Sleep(100);

            return !isLocked;
        }

        public static async Task<bool> CheckPartition(string filePath, int timeoutMillis)
        {
            int timeout = Environment.TickCount + timeoutMillis;
            bool isLocked;

            // Awaits the delay instead of sleeping, so no thread is held while waiting.
            while ((isLocked = CloneDevice(filePath)) && Environment.TickCount < timeout)
                await Task.Delay(100);

            return !isLocked;
        }
    }

}
