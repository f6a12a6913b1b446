/*
 * Wraps Windows native calls for three jobs: power actions (hibernate, sleep, reboot, power off),
 * taking exclusive control of a raw volume, and managing Enhanced Write Filter protection and its
 * hibernate-once-resume-many (HORM) mode on a drive. Each public method builds a device path from
 * a drive letter and opens its own handle. It makes its native calls, writes any failure and its
 * Win32 error code to the console, and returns a bool or null rather than throwing. The only state
 * that outlives a call is the locked handle from OpenDriveHandle, which the caller must later give
 * to CloseDriveHandle to unlock and release the volume.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PRIRORA.EmbeddedUtils
{
  public class DatabaseInfo
  {
    /// <summary>
    /// Raw CreateFile flag value with no matching FileAttributes member; OpenDriveHandle casts it
    /// to FileAttributes so it passes through the U4-marshalled parameter unchanged.
    /// </summary>
    private const uint FileFlagNoBuffering = 0x20000000;

    /// <summary>
    /// The first argument selects hibernate (true) or sleep (false); Suspend and Sleep differ only
    /// in that argument.
    /// </summary>
    [DllImport("Powrprof.dll", SetLastError = true)]
    static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

    /// <summary>
    /// Takes no SetLastError, so Suspend writes a fixed message rather than an error code when this
    /// returns false.
    /// </summary>
    [DllImport("Powrprof.dll")]
    static extern bool IsPwrHibernateAllowed();

    /// <summary>
    /// Each enum parameter is marshalled as a 32-bit unsigned value, so the numeric value of each
    /// managed enum goes straight to the native call as its flags.
    /// </summary>
    [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern SafeFileHandle CreateFile(
      string lpFileName,
      [MarshalAs(UnmanagedType.U4)] FileAccess dwDesiredAccess,
      [MarshalAs(UnmanagedType.U4)] FileShare dwShareMode,
      IntPtr lpSecurityAttributes,
      [MarshalAs(UnmanagedType.U4)] FileMode dwCreationDisposition,
      [MarshalAs(UnmanagedType.U4)] FileAttributes dwFlagsAndAttributes,
      IntPtr hTemplateFile);

    /// <summary>
    /// Every call in this class passes no input or output buffers and sizes of zero, so
    /// bytesReturned is required by the signature but never read.
    /// </summary>
    [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool DeviceIoControl(
      SafeFileHandle hDevice,
      IoControlCode dwIoControlCode,
      IntPtr lpInBuffer,
      uint nInBufferSize,
      IntPtr lpOutBuffer,
      uint nOutBufferSize,
      ref uint lpBytesReturned,
      IntPtr lpOverlapped);

    [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool EwfMgrActivateHORM(SafeFileHandle hVolume);

    [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool EwfMgrDeactivateHORM(SafeFileHandle hVolume);

    /// <summary>
    /// EntryPoint maps the native name to a managed name that differs from it; this import has no
    /// SetLastError, so callers never read a Win32 error after it.
    /// </summary>
    [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrIsHORMActivated", CharSet = CharSet.Auto)]
    static extern bool EwfMgIsHORMActivated(SafeFileHandle hVolume);

    [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool EwfMgrEnable(SafeFileHandle hVolume);

    [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool EwfMgrCommit(SafeFileHandle hVolume);

    [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool EwfMgrDisable(SafeFileHandle hVolume);

    [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool EwfMgrCommitAndDisableLive(SafeFileHandle hVolume);

    /// <summary>
    /// Declared Unicode so the device path string built by GetDriveFromLetter is passed as a wide
    /// string.
    /// </summary>
    [DllImport("Ewfapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern SafeFileHandle EwfMgrOpenProtected(string szDevice);

    [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern bool EwfMgrClose(SafeFileHandle hVolume);

    /// <summary>
    /// The caller reads the returned buffer and then frees it with LocalFree; a zero pointer means
    /// failure.
    /// </summary>
    [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern IntPtr EwfMgrGetProtectedVolumeConfig(SafeFileHandle hVolume);

    [DllImport("Kernel32", SetLastError = true)]
    static extern IntPtr LocalFree(IntPtr hMem);

    /**
     *  Starts a suspend operation.
     * 
     *  @return None.
     */
    public static void Suspend()
    {
      // Any exception from the native calls, such as a missing DLL, is caught and logged, so
      // Suspend never throws.
      try {
        // Checks that hibernation is allowed before asking for it, so an unsupported system gets a
        // clear message instead of a failed call.
        if (!IsPwrHibernateAllowed()) {
          Console.WriteLine("Suspend not supported.");
        }
        else if (!SetSuspendState(true, false, false)) {
          Console.WriteLine("Suspend failed.");
        }
      }
      catch (Exception ex) {
        Console.WriteLine("Error while trying to suspend: {0}.", ex.Message);
      }
    }

    /**
     *  Starts a sleep operation.
     * 
     *  @return None.
     */
    public static void Sleep()
    {
      try {
        // Same call as Suspend but with hibernate = false, and it requests sleep without first
        // checking whether the system supports it.
        if (!SetSuspendState(false, false, false)) {
          Console.WriteLine("Sleep failed.");
        }
      }
      catch (Exception ex) {
        Console.WriteLine("Error while trying to sleep: {0}.", ex.Message);
      }
    }

    /**
     *  Starts a reboot operation.
     * 
     *  @return None.
     */
    public static void Reboot()
    {
      try {
        // -r restarts, -f forces running applications to close and -t 0 removes the delay;
        // Process.Start returns once the process is launched, without waiting for it.
        Process.Start("shutdown.exe", "-r -f -t 0");
      }
      catch (Exception ex) {
        Console.WriteLine("Error while trying to reboot: {0}.", ex.Message);
      }
    }

    /**
     *  Starts a power off operation.
     * 
     *  @return None.
     */
    public static void PowerOff()
    {
      try {
        // -p turns the machine off at once and -f forces applications to close; only a failure to
        // launch shutdown.exe reaches the catch.
        Process.Start("shutdown.exe", "-p -f");
      }
      catch (Exception ex) {
        Console.WriteLine("Error while trying to power off: {0}.", ex.Message);
      }
    }

    /// <summary>
    /// Shared by IsDriveProtected; the caller owns the handle and disposes it.
    /// </summary>
    static bool IsDriveWriteProtected(SafeFileHandle driveHandle)
    {
      // A zero return is treated as not protected, so a query failure and an unprotected drive
      // both give false to the caller.
      IntPtr hConfig = EwfMgrGetProtectedVolumeConfig(driveHandle);
      if (hConfig == IntPtr.Zero) {
        Console.WriteLine("Error calling EwfMgrGetProtectedVolumeConfig: {0:X}.",
          Marshal.GetLastWin32Error());
        return false;
      }

      // Reads the 32-bit field at byte offset 4 of the returned configuration before the buffer is
      // freed; reading after LocalFree would touch released memory.
      int ewfState = Marshal.ReadInt32(hConfig, 4);
      LocalFree(hConfig);

      // Returns true only when that field is zero; any other value counts as not protected.
      return ewfState == 0;
    }

    static string GetDriveFromLetter(char driveLetter)
    {
      // Builds a Win32 device path to the volume, for example 'C' becomes \\.\C:, which every open
      // in this class uses; the letter is not checked, so a bad letter only shows up when the open
      // fails.
      return string.Concat("\\\\.\\", driveLetter, ":");
    }

    /**
     *  Checks if a certain drive is write protected.
     * 
     *  @param driveLetter Drive letter as seen by the user.
     * 
     *  @return True on success, false otherwise.
     */
    public static bool IsDriveProtected(char driveLetter)
    {
      // Starts as null so the finally block can tell whether an open happened before disposing.
      SafeFileHandle driveHandle = null;

      try {
        // Assumes the import never returns null; a failed open is detected through IsInvalid
        // instead.
        driveHandle = EwfMgrOpenProtected(GetDriveFromLetter(driveLetter));
        if (driveHandle.IsInvalid) {
          Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.",
            driveLetter, Marshal.GetLastWin32Error());
          return false;
        }

        return IsDriveWriteProtected(driveHandle);
      }
      catch (Exception ex) {
        Console.WriteLine("IsDriveProtected exception: {0}.", ex.Message);
      }
      finally {
        // Runs on every path, including the early returns inside the try, so the handle opened
        // here never outlives the call.
        if (driveHandle != null) {
          driveHandle.Dispose();
        }
      }

      // Reached only after an exception; that case also reports false.
      return false;
    }

    /**
     *  Locks and unmounts a drive.
     * 
     *  @param driveLetter Drive letter as seen by the user.
     * 
     *  @return A handle to a LockAndUnmnounted drive, or null if it fails.
     */
    public static SafeFileHandle OpenDriveHandle(char driveLetter)
    {
      // On success ownership of this handle passes to the caller; on each failure path it is
      // disposed here before returning null.
      SafeFileHandle driveHandle = null;

      try {
        // Opens the volume for read, sharing read and write with other handles, with the
        // no-buffering flag; the lock and dismount below act on this handle.
        driveHandle = CreateFile(GetDriveFromLetter(driveLetter),
          FileAccess.Read,
          FileShare.ReadWrite,
          IntPtr.Zero,
          FileMode.Open,
          (FileAttributes)FileFlagNoBuffering,
          IntPtr.Zero);
        if (driveHandle.IsInvalid) {
          Console.WriteLine("CreateFile failed to open drive {0}: {1:X}", driveLetter,
            Marshal.GetLastWin32Error());
          return null;
        }

        // One counter is reused for both DeviceIoControl calls because its value is never read.
        uint bytesReturned = 0;
        // Locks the volume first; the lock fails if other handles are using the volume, and the
        // dismount below depends on this lock being held.
        if (!DeviceIoControl(driveHandle,
               IoControlCode.FsctlLockVolume,
               IntPtr.Zero,
               0,
               IntPtr.Zero,
               0,
               ref bytesReturned,
               IntPtr.Zero)) {
          Console.WriteLine("Failed to lock drive {0}: {1:X}", driveLetter,
            Marshal.GetLastWin32Error());
          // Disposes before returning null so a failed lock leaves no open handle on the volume.
          driveHandle.Dispose();
          return null;
        }

        // Dismounts the file system while the lock is held; a failure here still releases the
        // handle, which also gives up the lock.
        if (!DeviceIoControl(driveHandle,
               IoControlCode.FsctlDismountVolume,
               IntPtr.Zero,
               0,
               IntPtr.Zero,
               0,
               ref bytesReturned,
               IntPtr.Zero)) {
          Console.WriteLine("Failed to unmount drive {0}: {1:X}", driveLetter,
            Marshal.GetLastWin32Error());
          driveHandle.Dispose();
          return null;
        }
      }
      catch (Exception ex) {
        Console.WriteLine("Error thrown in LockAndUnmountDrive for drive {0}: {1}", driveLetter, ex.Message);

        if (driveHandle != null) {
          driveHandle.Dispose();
        }

        return null;
      }

      // The returned handle keeps the volume locked and dismounted until CloseDriveHandle unlocks
      // it or the handle is disposed.
      return driveHandle;
    }

    /**
     *  Unlocks an already opened and locked drive.
     * 
     *  @param driveHandle Handle to an already opened drive.
     * 
     *  @return True on success, false otherwise.
     */
    public static bool CloseDriveHandle(SafeFileHandle driveHandle)
    {
      // Rejects null, invalid or already-closed handles before any native call, so passing the
      // same handle twice fails on the second call.
      if (driveHandle == null || driveHandle.IsInvalid || driveHandle.IsClosed) {
        Console.WriteLine("Invalid handle passed in UnlockDrive.");
        return false;
      }

      try {
        uint bytesReturned = 0;
        // Sends the unlock request for the lock taken in OpenDriveHandle.
        if (!DeviceIoControl(driveHandle,
          IoControlCode.FsctlUnlockVolume,
          IntPtr.Zero,
          0,
          IntPtr.Zero,
          0,
          ref bytesReturned,
          IntPtr.Zero)) {

          Console.WriteLine("Failed to unlock drive: {0:X}",
            Marshal.GetLastWin32Error());
          return false;
        }
      }
      catch (Exception ex) {
        Console.WriteLine("Error thrown in UnlockDrive {0}.", ex.Message);
        return false;
      }
      finally {
        // Disposes the handle on success, failure and exception alike, so the caller must not use
        // it after this call, whatever the result.
        driveHandle.Dispose();
      }

      return true;
    }

    /**
     *  Checks if EWF volume is activated.
     * 
     *  @param driveLetter Drive letter as seen by the user.
     * 
     *  @return True if it's activated, false otherwise.
     */
    public static bool IsEWFVolumeActivated(char driveLetter)
    {
      SafeFileHandle driveHandle = null;

      try {
        driveHandle = EwfMgrOpenProtected(GetDriveFromLetter(driveLetter));
        if (driveHandle.IsInvalid) {
          Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.",
            driveLetter, Marshal.GetLastWin32Error());
          return false;
        }

        // Returns the native answer directly; the finally block still disposes the handle after
        // the value is computed.
        return EwfMgIsHORMActivated(driveHandle);
      }
      catch (Exception ex) {
        Console.WriteLine("EnsureHORMActivated exception: {0}.", ex.Message);
      }
      finally {
        if (driveHandle != null) {
          driveHandle.Dispose();
        }
      }

      return false;
    }

    /**
     *  Activates EWF volume if it isn't already activated.
     * 
     *  @param driveLetter Drive letter as seen by the user.
     * 
     *  @return True on success or it's already activated, false otherwise.
     */
    public static bool ActivateEWFVolume(char driveLetter)
    {
      SafeFileHandle driveHandle = null;

      try {
        driveHandle = EwfMgrOpenProtected(GetDriveFromLetter(driveLetter));
        if (driveHandle.IsInvalid) {
          Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.",
            driveLetter, Marshal.GetLastWin32Error());
          return false;
        }

        // Checks the current HORM state first so that calling this on an already active drive
        // returns true without a second activation.
        bool ewfActivated = EwfMgIsHORMActivated(driveHandle);

        if (!ewfActivated) {
          if (!EwfMgrActivateHORM(driveHandle)) {
            Console.WriteLine("EwfMgrActivateHORM failed for drive {0}: {1:X}.",
              driveLetter, Marshal.GetLastWin32Error());
            return false;
          }
        }

        return true;
      }
      catch (Exception ex) {
        Console.WriteLine("EnsureHORMActivated exception: {0}.", ex.Message);
      }
      finally {
        if (driveHandle != null) {
          driveHandle.Dispose();
        }
      }

      return false;
    }

    /**
     *  Deactivates EWF and unprotects drive.
     * 
     *  @param driveLetter Drive letter as seen by the user.
     * 
     *  @return True on success, false otherwise.
     */
    public static bool DeactivateEWFAndUnprotectDrive(char driveLetter)
    {
      SafeFileHandle driveHandle = null;

      try {
        driveHandle = EwfMgrOpenProtected(GetDriveFromLetter(driveLetter));
        if (driveHandle.IsInvalid) {
          Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.",
            driveLetter, Marshal.GetLastWin32Error());
          return false;
        }

        // Turns HORM off only when it is on; a deactivation failure is logged but does not stop
        // the commit below or change the result.
        bool ewfActivated = EwfMgIsHORMActivated(driveHandle);
        if (ewfActivated) {
          if (!EwfMgrDeactivateHORM(driveHandle)) {
            Console.WriteLine("EwfMgrDeactivateHORM failed for drive {0}: {1:X}.", driveLetter,
              Marshal.GetLastWin32Error());
          }
        }

        // The method's result depends only on this call, so it can return true even though HORM
        // deactivation failed.
        bool result = EwfMgrCommitAndDisableLive(driveHandle);
        if (!result) {
          Console.WriteLine("EwfMgrCommitAndDisableLive failed for drive {0}: {1:X}.", driveLetter,
            Marshal.GetLastWin32Error());
        }

        return result;
      }
      catch (Exception ex) {
        Console.WriteLine("DisableHORMAndUnprotectDrive exception: {0}.",
          ex.Message);
      }
      finally {
        if (driveHandle != null) {
          driveHandle.Dispose();
        }
      }

      return false;
    }

    /**
     *  Protects the drive.
     * 
     *  @param driveLetter Drive letter as seen by the user.
     * 
     *  @return True on success, false otherwise.
     */
    public static bool ProtectDrive(char driveLetter)
    {
      SafeFileHandle driveHandle = null;

      try {
        driveHandle = EwfMgrOpenProtected(GetDriveFromLetter(driveLetter));
        if (driveHandle.IsInvalid) {
          Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.",
            driveLetter, Marshal.GetLastWin32Error());
          return false;
        }

        // Calls enable without reading the current state first, and returns the native result
        // unchanged.
        bool result = EwfMgrEnable(driveHandle);
        if (!result) {
          Console.WriteLine("EwfMgrEnable failed for drive {0}: {1:X}.", driveLetter,
            Marshal.GetLastWin32Error());
        }

        return result;
      }
      catch (Exception ex) {
        Console.WriteLine("ProtectDrive exception: {0}.", ex.Message);
      }
      finally {
        if (driveHandle != null) {
          driveHandle.Dispose();
        }
      }

      return false;
    }

    /// <summary>
    /// Control codes follow the Windows CTL_CODE layout: device type in the high 16 bits, access in
    /// bits 14-15, function in bits 2-13 and transfer method in the low 2 bits. For example
    /// FsctlLockVolume 0x90018 is device type 9 (FileDevice.FileSystem), function 6 (0x18 &gt;&gt;
    /// 2) and method 0 (IoMethod.Buffered). Each Base member holds just a device type, as
    /// StorageBase 0x2D matches FileDevice.MassStorage 45; only the three Fsctl volume codes are
    /// passed by this class.
    /// </summary>
    [Flags]
    private enum IoControlCode : uint
    {
      // Storage
      StorageBase = 0x2D,
      StorageCheckVerify = 0x2D4800,
      StorageCheckVerify2 = 0x2D0800,
      StorageMediaRemoval = 0x2D4804,
      StorageEjectMedia = 0x2D4808,
      StorageLoadMedia = 0x2D480C,
      StorageLoadMedia2 = 0x2D080C,
      StorageReserve = 0x2D4810,
      StorageRelease = 0x2D4814,
      StorageFindNewDevices = 0x2D4818,
      StorageEjectionControl = 0x2D0940,
      StorageMcnControl = 0x2D0944,
      StorageGetMediaTypes = 0x2D0C00,
      StorageGetMediaTypesEx = 0x2D0C04,
      StorageResetBus = 0x2D5000,
      StorageResetDevice = 0x2D5004,
      StorageGetDeviceNumber = 0x2D1080,
      StoragePredictFailure = 0x2D1100,
      StorageObsoleteResetBus = 0x2DD000,
      StorageObsoleteResetDevice = 0x2DD004,

      // Disk
      DiskBase = 0x7,
      DiskGetDriveGeometry = 0x70000,
      DiskGetPartitionInfo = 0x74004,
      DiskSetPartitionInfo = 0x7C008,
      DiskGetDriveLayout = 0x7400C,
      DiskSetDriveLayout = 0x7C010,
      DiskVerify = 0x70014,
      DiskFormatTracks = 0x7C018,
      DiskReassignBlocks = 0x7C01C,
      DiskPerformance = 0x70020,
      DiskIsWritable = 0x70024,
      DiskLogging = 0x70028,
      DiskFormatTracksEx = 0x7C02C,
      DiskHistogramStructure = 0x70030,
      DiskHistogramData = 0x70034,
      DiskHistogramReset = 0x70038,
      DiskRequestStructure = 0x7003C,
      DiskRequestData = 0x70040,
      DiskControllerNumber = 0x70044,
      DiskSmartGetVersion = 0x74080,
      DiskSmartSendDriveCommand = 0x7C084,
      DiskSmartRcvDriveData = 0x7C088,
      DiskUpdateDriveSize = 0x7C0C8,
      DiskGrowPartition = 0x7C0D0,
      DiskGetCacheInformation = 0x740D4,
      DiskSetCacheInformation = 0x7C0D8,
      DiskDeleteDriveLayout = 0x7C100,
      DiskFormatDrive = 0x7C3CC,
      DiskSenseDevice = 0x703E0,
      DiskCheckVerify = 0x74800,
      DiskMediaRemoval = 0x74804,
      DiskEjectMedia = 0x74808,
      DiskLoadMedia = 0x7480C,
      DiskReserve = 0x74810,
      DiskRelease = 0x74814,
      DiskFindNewDevices = 0x74818,
      DiskGetMediaTypes = 0x70C00,

      // Changer
      ChangerBase = 0x30,
      ChangerGetParameters = 0x304000,
      ChangerGetStatus = 0x304004,
      ChangerGetProductData = 0x304008,
      ChangerSetAccess = 0x30C010,
      ChangerGetElementStatus = 0x30C014,
      ChangerInitializeElementStatus = 0x304018,
      ChangerSetPosition = 0x30401C,
      ChangerExchangeMedium = 0x304020,
      ChangerMoveMedium = 0x304024,
      ChangerReinitializeTarget = 0x304028,
      ChangerQueryVolumeTags = 0x30C02C,

      // File system
      FsctlRequestOplockLevel1 = 0x90000,
      FsctlRequestOplockLevel2 = 0x90004,
      FsctlRequestBatchOplock = 0x90008,
      FsctlOplockBreakAcknowledge = 0x9000C,
      FsctlOpBatchAckClosePending = 0x90010,
      FsctlOplockBreakNotify = 0x90014,
      FsctlLockVolume = 0x90018,
      FsctlUnlockVolume = 0x9001C,
      FsctlDismountVolume = 0x90020,
      FsctlIsVolumeMounted = 0x90028,
      FsctlIsPathnameValid = 0x9002C,
      FsctlMarkVolumeDirty = 0x90030,
      FsctlQueryRetrievalPointers = 0x9003B,
      FsctlGetCompression = 0x9003C,
      FsctlSetCompression = 0x9C040,
      FsctlMarkAsSystemHive = 0x9004F,
      FsctlOplockBreakAckNo2 = 0x90050,
      FsctlInvalidateVolumes = 0x90054,
      FsctlQueryFatBpb = 0x90058,
      FsctlRequestFilterOplock = 0x9005C,
      FsctlFileSystemGetStatistics = 0x90060,
      FsctlGetNtfsVolumeData = 0x90064,
      FsctlGetNtfsFileRecord = 0x90068,
      FsctlGetVolumeBitmap = 0x9006F,
      FsctlGetRetrievalPointers = 0x90073,
      FsctlMoveFile = 0x90074,
      FsctlIsVolumeDirty = 0x90078,
      FsctlGetHfsInformation = 0x9007C,
      FsctlAllowExtendedDasdIo = 0x90083,
      FsctlReadPropertyData = 0x90087,
      FsctlWritePropertyData = 0x9008B,
      FsctlFindFilesBySid = 0x9008F,
      FsctlDumpPropertyData = 0x90097,
      FsctlSetObjectId = 0x90098,
      FsctlGetObjectId = 0x9009C,
      FsctlDeleteObjectId = 0x900A0,
      FsctlSetReparsePoint = 0x900A4,
      FsctlGetReparsePoint = 0x900A8,
      FsctlDeleteReparsePoint = 0x900AC,
      FsctlEnumUsnData = 0x900B3,
      FsctlSecurityIdCheck = 0x940B7,
      FsctlReadUsnJournal = 0x900BB,
      FsctlSetObjectIdExtended = 0x900BC,
      FsctlCreateOrGetObjectId = 0x900C0,
      FsctlSetSparse = 0x900C4,
      FsctlSetZeroData = 0x980C8,
      FsctlQueryAllocatedRanges = 0x940CF,
      FsctlEnableUpgrade = 0x980D0,
      FsctlSetEncryption = 0x900D7,
      FsctlEncryptionFsctlIo = 0x900DB,
      FsctlWriteRawEncrypted = 0x900DF,
      FsctlReadRawEncrypted = 0x900E3,
      FsctlCreateUsnJournal = 0x900E7,
      FsctlReadFileUsnData = 0x900EB,
      FsctlWriteUsnCloseRecord = 0x900EF,
      FsctlExtendVolume = 0x900F0,
      FsctlQueryUsnJournal = 0x900F4,
      FsctlDeleteUsnJournal = 0x900F8,
      FsctlMarkHandle = 0x900FC,
      FsctlSisCopyFile = 0x90100,
      FsctlSisLinkFiles = 0x9C104,
      FsctlHsmMsg = 0x9C108,
      FsctlNssControl = 0x9810C,
      FsctlHsmData = 0x9C113,
      FsctlRecallFile = 0x90117,
      FsctlNssRcontrol = 0x94118,

      // Video
      VideoQuerySupportedBrightness = 0x230494,
      VideoQueryDisplayBrightness = 0x230498,
      VideoSetDisplayBrightness = 0x23049C,
    }

    /// <summary>
    /// The transfer methods that make up the low two bits of each IoControlCode value.
    /// </summary>
    [Flags]
    private enum IoMethod : uint
    {
      Buffered = 0,
      InDirect = 1,
      OutDirect = 2,
      Neither = 3,
    }

    /// <summary>
    /// Device type numbers that make up the high 16 bits of each IoControlCode value, as Disk 7
    /// matches DiskBase and Changer 48 matches ChangerBase 0x30.
    /// </summary>
    [Flags]
    private enum FileDevice : uint
    {
      Beep = 1,
      CDRom = 2,
      CDRomFileSystem = 3,
      Controller = 4,
      Datalink = 5,
      Dfs = 6,
      Disk = 7,
      DiskFileSystem = 8,
      FileSystem = 9,
      InportPort = 10,
      Keyboard = 11,
      Mailslot = 12,
      MidiIn = 13,
      MidiOut = 14,
      Mouse = 15,
      MultiUncProvider = 16,
      NamedPipe = 17,
      Network = 18,
      NetworkBrowser = 19,
      NetworkFileSystem = 20,
      Null = 21,
      ParallelPort = 22,
      PhysicalNetcard = 23,
      Printer = 24,
      Scanner = 25,
      SerialMousePort = 26,
      SerialPort = 27,
      Screen = 28,
      Sound = 29,
      Streams = 30,
      Tape = 31,
      TapeFileSystem = 32,
      Transport = 33,
      Unknown = 34,
      Video = 35,
      VirtualDisk = 36,
      WaveIn = 37,
      WaveOut = 38,
      Port8042 = 39,
      NetworkRedirector = 40,
      Battery = 41,
      BusExtender = 42,
      Modem = 43,
      Vdm = 44,
      MassStorage = 45,
      Smb = 46,
      Ks = 47,
      Changer = 48,
      Smartcard = 49,
      Acpi = 50,
      Dvd = 51,
      FullscreenVideo = 52,
      DfsFileSystem = 53,
      DfsVolume = 54,
      Serenum = 55,
      Termsrv = 56,
      Ksec = 57,
      Fips = 58,
      Infiniband = 59,
      Vmbus = 62,
      CryptProvider = 63,
      Wpd = 64,
      Bluetooth = 65,
      MtComposite = 66,
      MtTransport = 67,
      Biometric = 68,
      Pmi = 69,
    }
  }
}
