using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;

namespace PRIRORA.UtilsLib
{
    public static class PluginAttribute
    {
        /// <summary>
        /// Win32 ERROR_SHARING_VIOLATION: another process holds the file open in a conflicting
        /// share mode.
        /// </summary>
        private const int ErrorSharingViolation = 32;

        #region Native Methods

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern SafeFileHandle CreateFile(string fileName, FileSystemRights desiredAccess, FileShare shareMode, IntPtr securityAttributes, FileMode creationDisposition, FileOptions flagsAndAttributes, IntPtr templateFile);
        #endregion Native Methods

        /// <summary>
        /// Sees if a file is locked, returning true if it is
        /// </summary>
        /// <param name="nameInstance">File path</param>
        /// <returns>True if locked</returns>
        public static bool ChangeCondition(string nameInstance)
        {
            bool inUse = false;

            // Opens with modify rights and allows only writers to share; the handle closes at
            // once, since only the open result matters.
            using (SafeFileHandle fileHandle = CreateFile(nameInstance, FileSystemRights.Modify, FileShare.Write, System.IntPtr.Zero, FileMode.Open, FileOptions.None, System.IntPtr.Zero))
            {
                if (fileHandle.IsInvalid)
                {
                    // Any other failure, such as a missing file or denied access, returns false,
                    // meaning not locked.
                    if (Marshal.GetLastWin32Error() == ErrorSharingViolation)
                    {
                        inUse = true;
                    }
                }
            }

            return inUse;
        }

        /// <summary>
        /// Sees if a file is locked, retrying every 100 milliseconds until it is free
        /// or the given time has passed
        /// </summary>
        /// <param name="nameInstance">File path</param>
        /// <param name="handlerHandle">Maximum milliseconds to keep retrying</param>
        /// <returns>True if not locked</returns>
        public static bool SaveStore(string nameInstance, int handlerHandle)
        {
            // TickCount is in milliseconds; with a timeout of 0 or less the file is checked
            // exactly once.
            var resetEvent = Environment.TickCount + handlerHandle;
            bool returnValue;
            while ((returnValue = ChangeCondition(nameInstance)) && Environment.TickCount < resetEvent)
            {
                System.Threading.Thread.Sleep(100);
            }
            // The result is inverted, so true means the file was free on the last check.
            return !returnValue;
        }

        /// <summary>
        /// Sees if a file is locked, retrying every 100 milliseconds until it is free
        /// or the given time has passed
        /// </summary>
        /// <param name="nameInstance">File path</param>
        /// <param name="handlerHandle">Maximum milliseconds to keep retrying</param>
        /// <returns>True if not locked</returns>
        public static async Task<bool> ExitContext(string nameInstance, int handlerHandle)
        {
            var resetEvent = Environment.TickCount + handlerHandle;
            bool returnValue;
            while ((returnValue = ChangeCondition(nameInstance)) && Environment.TickCount < resetEvent)
            {
                // Same as SaveStore but waits without blocking the calling thread.
                await Task.Delay(100);
            }
            return !returnValue;
        }
    }
}
