/*
 * Detects whether another process holds a file by calling Win32 CreateFile directly and counting
 * only a sharing-violation error as "in use". Any other failure, such as a missing file, counts as
 * not in use. The two wait methods poll that check every 100 ms until the file is free or the
 * timeout passes; one blocks the thread and the other awaits.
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
   public static class FileSystemUtils
   {
      [DllImport("kernel32.dll",
                 CharSet = CharSet.Auto,
                 SetLastError = true)]
      private static extern SafeFileHandle CreateFile(string filename, FileSystemRights dwDesiredAccess, FileShare dwShareMode, IntPtr lpSecurityAttributes,
                                                      FileMode dwCreationDisposition, FileOptions dwFlagsAndAttributes, IntPtr hTemplateFile);

      private const int ERROR_SHARING_VIOLATION = 32;

      public static bool FileIsInUse(string fileName)
      {
         var inUse = false;

         using (var fileHandle = CreateFile(fileName, FileSystemRights.Modify, FileShare.Write, IntPtr.Zero, FileMode.Open, FileOptions.None, IntPtr.Zero))
         {
            // GetLastWin32Error is meaningful here only because the import sets SetLastError =
            // true. The error code is read straight after the failed call.
            if (fileHandle.IsInvalid && Marshal.GetLastWin32Error() == ERROR_SHARING_VIOLATION)
            {
               inUse = true;
            }
         }

         return inUse;
      }

      public static bool WaitForFileToBeUnused(string fileName, int timeoutMs)
      {
         // With timeoutMs 0 the loop makes one check and never sleeps, because TickCount is not
         // below stopAt.
         var stopAt = Environment.TickCount + timeoutMs;
         bool lockedFile;
         while ((lockedFile = FileIsInUse(fileName)) && Environment.TickCount < stopAt)
         {
            Thread.Sleep(100);
         }

         // Reflects the last check made, so false means the file was still locked when time ran
         // out.
         return !lockedFile;
      }

      public static async Task<bool> WaitForFileToBeUnusedAsync(string fileName, int timeoutMs)
      {
         var stopAt = Environment.TickCount + timeoutMs;
         bool lockedFile;
         while ((lockedFile = FileIsInUse(fileName)) && Environment.TickCount < stopAt)
         {
            await Task.Delay(100);
         }

         return !lockedFile;
      }
   }
}
