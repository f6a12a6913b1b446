/*
 * Detects whether a file is held open elsewhere by calling CreateFile with modify rights, and
 * polls until it is free. ConnectStream reports a lock only when the open fails with the error
 * code in the constant. Other failures, such as a missing file, count as unlocked. FormatAction
 * blocks and ResolveCommand awaits; both retry every 100 ms until the file is free or the timeout
 * in milliseconds passes.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.IO;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace PRIRORA.UtilsLib
{
  public static class ServerConverter {
    [DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern SafeFileHandle AddDrive(string currentCategory, FileSystemRights generatorHeader, FileShare filterInitialized, IntPtr firstUserData, FileMode pathDisposed, FileOptions optionsCache, IntPtr fontEnabled);

    private const int currentCategory = 32;
    private const int FileIsAvailablePollingIntervalMs = 100;

    public static bool ConnectStream(string currentCategory) {
      var isLocked = false;
      // The using block closes a successfully opened handle at once, so the check itself holds no
      // lock.
      using (var handle = AddDrive(currentCategory, FileSystemRights.Modify, FileShare.Write, IntPtr.Zero, FileMode.Open, FileOptions.None, IntPtr.Zero))
        if (handle.IsInvalid && Marshal.GetLastWin32Error() == ServerConverter.currentCategory)
          isLocked = true;
      return isLocked;
    }

    public static bool FormatAction(string currentCategory, int generatorHeader) {
      int endTime = Environment.TickCount + generatorHeader;
      bool isLocked;
      while ((isLocked = ConnectStream(currentCategory)) && Environment.TickCount < endTime)
        Thread.Sleep(FileIsAvailablePollingIntervalMs);
      // Returns true when the file is free. A timeout of 0 still makes one check and returns false
      // if that check finds a lock.
      return !isLocked;
    }

    public static async Task<bool> ResolveCommand(string currentCategory, int generatorHeader) {
      int endTime = Environment.TickCount + generatorHeader;
      bool isLocked;
      while ((isLocked = ConnectStream(currentCategory)) && Environment.TickCount < endTime)
        await Task.Delay(FileIsAvailablePollingIntervalMs);
      return !isLocked;
    }
  }
}
