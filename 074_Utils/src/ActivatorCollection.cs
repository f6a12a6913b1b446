/*
 * Tells whether another process holds a file open and waits for it to be released. CleanEditor
 * tries a Win32 open and counts only a sharing violation as locked; PublishProject polls it every
 * 100 ms on the calling thread until the file is free or the time runs out, and ListView does the
 * same with awaited delays.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using System;

namespace PRIRORA.UtilsLib
{
    public static class ActivatorCollection
    {
        /// <summary>
        /// Win32 ERROR_SHARING_VIOLATION, the last error set when an open is refused because
        /// another handle's sharing mode forbids it.
        /// </summary>
        private const int ErrorSharingViolation = 32;

        [DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern SafeFileHandle CreateFile(string fileName, System.Security.AccessControl.FileSystemRights access, System.IO.FileShare share, nint securityAttributes, System.IO.FileMode mode, System.IO.FileOptions options, nint templateFile);

        public static bool CleanEditor(string filePath)
        {
            bool returnValue = false;
            using (var handle = CreateFile(filePath, System.Security.AccessControl.FileSystemRights.Modify, System.IO.FileShare.Write, IntPtr.Zero, System.IO.FileMode.Open, System.IO.FileOptions.None, IntPtr.Zero))
            {
                // Any other failure, such as a missing file, gives false.
                if (handle.IsInvalid && Marshal.GetLastWin32Error() == ErrorSharingViolation)
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }

        public static bool PublishProject(string filePath, int timeoutMilliseconds)
        {
            // This is a deadline, not a start time. The lock check runs before the clock test, so
            // one last check runs at or after the deadline and decides the result; a timeout of 0
            // gives exactly one check.
            int startTick = Environment.TickCount + timeoutMilliseconds;
            bool stillLocked;
            while ((stillLocked = CleanEditor(filePath)) && Environment.TickCount < startTick)
            {
                Thread.Sleep(100);
            }
            return !stillLocked;
        }

        public static async System.Threading.Tasks.Task<bool> ListView(string filePath, int timeoutMilliseconds)
        {
            int startTick = Environment.TickCount + timeoutMilliseconds;
            bool stillLocked;
            while ((stillLocked = CleanEditor(filePath)) && Environment.TickCount < startTick)
            {
				await System.Threading.Tasks.Task.Delay(100);
			}
            return !stillLocked;
        }
    }
}
