/*
 * Wraps Windows native calls for an embedded device. It reads and changes Enhanced Write Filter
 * protection and HORM state on a drive through Ewfapi.dll, locks, dismounts and unlocks volumes
 * through Kernel32 DeviceIoControl, and hibernates, sleeps, restarts or powers off the machine.
 * Each drive method turns a letter into a device path, opens a handle, makes one or two native
 * calls and disposes the handle before it returns. LockAndUnmountDrive is the one exception: on
 * success it hands its open handle to the caller for a later UnlockDrive. Every public method
 * catches exceptions and writes failures to the console instead of throwing, and the drive methods
 * report failure as false or null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

#pragma warning disable CA1401
#pragma warning disable CA1028
#pragma warning disable CA1712
#pragma warning disable 1591
namespace PRIRORA.EmbeddedUtils
{

  /// <summary>
  /// Every member is static and the class keeps no fields that change, so each call stands alone.
  /// The only state carried from one call to the next is the handle that LockAndUnmountDrive
  /// returns and UnlockDrive consumes.
  /// </summary>
  public class GroupInfo
  {
    #region Private Data

    /// <summary>
    /// Passed to CreateFile as the flags argument so that access through the volume handle bypasses
    /// the system cache. It is cast to FileAttributes only to fit the declared parameter type, and
    /// the number reaches the native call unchanged.
    /// </summary>
    private const uint FileFlagNoBuffering = 0x20000000;

    /// <summary>
    /// Members take implicit values: Buffered is 0, InDirect 1, OutDirect 2 and Neither 3.
    /// Reordering or inserting members would change these numbers.
    /// </summary>
    [Flags]
    enum IoMethod : uint
    {
      Buffered = 0x0,
      InDirect,
      OutDirect,
      Neither,
    }

    /// <summary>
    /// Members hold whole control codes that are handed unchanged to DeviceIoControl as its
    /// control-code argument, so each value must match the code the driver expects. The calls in
    /// this file use FsctlLockVolume, FsctlDismountVolume and FsctlUnlockVolume.
    /// </summary>
    [Flags]
    enum IoControlCode : uint
    {
      StorageBase = 0x2d,
      StorageCheckVerify = 0x2d4800,
      StorageCheckVerify2 = 0x2d0800,
      StorageMediaRemoval = 0x2d4804,
      StorageEjectMedia = 0x2d4808,
      StorageLoadMedia = 0x2d480c,
      StorageLoadMedia2 = 0x2d080c,
      StorageReserve = 0x2d4810,
      StorageRelease = 0x2d4814,
      StorageFindNewDevices = 0x2d4818,
      StorageEjectionControl = 0x2d0940,
      StorageMcnControl = 0x2d0944,
      StorageGetMediaTypes = 0x2d0c00,
      StorageGetMediaTypesEx = 0x2d0c04,
      StorageResetBus = 0x2d5000,
      StorageResetDevice = 0x2d5004,
      StorageGetDeviceNumber = 0x2d1080,
      StoragePredictFailure = 0x2d1100,
      StorageObsoleteResetBus = 0x2dd000,
      StorageObsoleteResetDevice = 0x2dd004,

      DiskBase = 0x7,
      DiskGetDriveGeometry = 0x70000,
      DiskGetPartitionInfo = 0x74004,
      DiskSetPartitionInfo = 0x7c008,
      DiskGetDriveLayout = 0x7400c,
      DiskSetDriveLayout = 0x7c010,
      DiskVerify = 0x70014,
      DiskFormatTracks = 0x7c018,
      DiskReassignBlocks = 0x7c01c,
      DiskPerformance = 0x70020,
      DiskIsWritable = 0x70024,
      DiskLogging = 0x70028,
      DiskFormatTracksEx = 0x7c02c,
      DiskHistogramStructure = 0x70030,
      DiskHistogramData = 0x70034,
      DiskHistogramReset = 0x70038,
      DiskRequestStructure = 0x7003c,
      DiskRequestData = 0x70040,
      DiskControllerNumber = 0x70044,
      DiskSmartGetVersion = 0x74080,
      DiskSmartSendDriveCommand = 0x7c084,
      DiskSmartRcvDriveData = 0x7c088,
      DiskUpdateDriveSize = 0x7c0c8,
      DiskGrowPartition = 0x7c0d0,
      DiskGetCacheInformation = 0x740d4,
      DiskSetCacheInformation = 0x7c0d8,
      DiskDeleteDriveLayout = 0x7c100,
      DiskFormatDrive = 0x7c3cc,
      DiskSenseDevice = 0x703e0,
      DiskCheckVerify = 0x74800,
      DiskMediaRemoval = 0x74804,
      DiskEjectMedia = 0x74808,
      DiskLoadMedia = 0x7480c,
      DiskReserve = 0x74810,
      DiskRelease = 0x74814,
      DiskFindNewDevices = 0x74818,
      DiskGetMediaTypes = 0x70c00,

      ChangerBase = 0x30,
      ChangerGetParameters = 0x304000,
      ChangerGetStatus = 0x304004,
      ChangerGetProductData = 0x304008,
      ChangerSetAccess = 0x30c010,
      ChangerGetElementStatus = 0x30c014,
      ChangerInitializeElementStatus = 0x304018,
      ChangerSetPosition = 0x30401c,
      ChangerExchangeMedium = 0x304020,
      ChangerMoveMedium = 0x304024,
      ChangerReinitializeTarget = 0x304028,
      ChangerQueryVolumeTags = 0x30c02c,

      FsctlRequestOplockLevel1 = 0x90000,
      FsctlRequestOplockLevel2 = 0x90004,
      FsctlRequestBatchOplock = 0x90008,
      FsctlOplockBreakAcknowledge = 0x9000c,
      FsctlOpBatchAckClosePending = 0x90010,
      FsctlOplockBreakNotify = 0x90014,
      FsctlLockVolume = 0x90018,
      FsctlUnlockVolume = 0x9001c,
      FsctlDismountVolume = 0x90020,
      FsctlIsVolumeMounted = 0x90028,
      FsctlIsPathnameValid = 0x9002c,
      FsctlMarkVolumeDirty = 0x90030,
      FsctlQueryRetrievalPointers = 0x9003b,
      FsctlGetCompression = 0x9003c,
      FsctlSetCompression = 0x9c040,
      FsctlMarkAsSystemHive = 0x9004f,
      FsctlOplockBreakAckNo2 = 0x90050,
      FsctlInvalidateVolumes = 0x90054,
      FsctlQueryFatBpb = 0x90058,
      FsctlRequestFilterOplock = 0x9005c,
      FsctlFileSystemGetStatistics = 0x90060,
      FsctlGetNtfsVolumeData = 0x90064,
      FsctlGetNtfsFileRecord = 0x90068,
      FsctlGetVolumeBitmap = 0x9006f,
      FsctlGetRetrievalPointers = 0x90073,
      FsctlMoveFile = 0x90074,
      FsctlIsVolumeDirty = 0x90078,
      FsctlGetHfsInformation = 0x9007c,
      FsctlAllowExtendedDasdIo = 0x90083,
      FsctlReadPropertyData = 0x90087,
      FsctlWritePropertyData = 0x9008b,
      FsctlFindFilesBySid = 0x9008f,
      FsctlDumpPropertyData = 0x90097,
      FsctlSetObjectId = 0x90098,
      FsctlGetObjectId = 0x9009c,
      FsctlDeleteObjectId = 0x900a0,
      FsctlSetReparsePoint = 0x900a4,
      FsctlGetReparsePoint = 0x900a8,
      FsctlDeleteReparsePoint = 0x900ac,
      FsctlEnumUsnData = 0x900b3,
      FsctlSecurityIdCheck = 0x940b7,
      FsctlReadUsnJournal = 0x900bb,
      FsctlSetObjectIdExtended = 0x900bc,
      FsctlCreateOrGetObjectId = 0x900c0,
      FsctlSetSparse = 0x900c4,
      FsctlSetZeroData = 0x980c8,
      FsctlQueryAllocatedRanges = 0x940cf,
      FsctlEnableUpgrade = 0x980d0,
      FsctlSetEncryption = 0x900d7,
      FsctlEncryptionFsctlIo = 0x900db,
      FsctlWriteRawEncrypted = 0x900df,
      FsctlReadRawEncrypted = 0x900e3,
      FsctlCreateUsnJournal = 0x900e7,
      FsctlReadFileUsnData = 0x900eb,
      FsctlWriteUsnCloseRecord = 0x900ef,
      FsctlExtendVolume = 0x900f0,
      FsctlQueryUsnJournal = 0x900f4,
      FsctlDeleteUsnJournal = 0x900f8,
      FsctlMarkHandle = 0x900fc,
      FsctlSisCopyFile = 0x90100,
      FsctlSisLinkFiles = 0x9c104,
      FsctlHsmMsg = 0x9c108,
      FsctlNssControl = 0x9810c,
      FsctlHsmData = 0x9c113,
      FsctlRecallFile = 0x90117,
      FsctlNssRcontrol = 0x94118,

      VideoQuerySupportedBrightness = 0x230494,
      VideoQueryDisplayBrightness = 0x230498,
      VideoSetDisplayBrightness = 0x23049c,
    }

    /// <summary>
    /// Values count up by one from Beep = 1 in declaration order, so Infiniband is 59. Vmbus is
    /// pinned at 62, which skips 60 and 61, and the members after it continue from there, ending
    /// with Pmi = 69. Inserting a member before Vmbus shifts every value above it up to that point.
    /// </summary>
    [Flags]
    enum FileDevice : uint
    {
      Beep = 1,
      CdRom,
      CdRomFileSystem,
      Controller,
      Datalink,
      Dfs,
      Disk,
      DiskFileSystem,
      FileSystem,
      InportPort,
      Keyboard,
      Mailslot,
      MidiIn,
      MidiOut,
      Mouse,
      MultiUncProvider,
      NamedPipe,
      Network,
      NetworkBrowser,
      NetworkFileSystem,
      Null,
      ParallelPort,
      PhysicalNetcard,
      Printer,
      Scanner,
      SerialMousePort,
      SerialPort,
      Screen,
      Sound,
      Streams,
      Tape,
      TapeFileSystem,
      Transport,
      Unknown,
      Video,
      VirtualDisk,
      WaveIn,
      WaveOut,
      Port8042,
      NetworkRedirector,
      Battery,
      BusExtender,
      Modem,
      Vdm,
      MassStorage,
      Smb,
      Ks,
      Changer,
      Smartcard,
      Acpi,
      Dvd,
      FullscreenVideo,
      DfsFileSystem,
      DfsVolume,
      Serenum,
      Termsrv,
      Ksec,
      Fips,
      Infiniband,
      Vmbus = 62,
      CryptProvider,
      Wpd,
      Bluetooth,
      MtComposite,
      MtTransport,
      Biometric,
      Pmi,
    }
    #endregion

    /// <summary>
    /// bHibernate chooses hibernation instead of sleep. Both callers pass false for bForce and
    /// bWakeupEventsDisabled.
    /// </summary>
    [DllImport("Powrprof.dll", SetLastError = true)]
    private static extern bool SetSuspendState(bool bHibernate, bool bForce,
      bool bWakeupEventsDisabled);

    /// <summary>
    /// Suspend checks this before it hibernates; Sleep does not.
    /// </summary>
    [DllImport("Powrprof.dll")]
    private static extern bool IsPwrHibernateAllowed();

    /// <summary>
    /// Marshalled as four-byte values, the FileAccess, FileShare, FileMode and flag arguments reach
    /// the native call as their plain numbers. A failed open comes back as a handle whose IsInvalid
    /// is true rather than as an exception.
    /// </summary>
    [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern SafeFileHandle CreateFile(
        string lpFileName,
        [MarshalAs(UnmanagedType.U4)] FileAccess dwDesiredAccess,
        [MarshalAs(UnmanagedType.U4)] FileShare dwShareMode,
        IntPtr lpSecurityAttributes,
        [MarshalAs(UnmanagedType.U4)] FileMode dwCreationDisposition,
        [MarshalAs(UnmanagedType.U4)] FileAttributes dwFlagsAndAttributes,
        IntPtr hTemplateFile);

    /// <summary>
    /// Every call in this file is synchronous, with no input or output buffer and a zero overlapped
    /// pointer. pBytesReturned must still be passed by reference, although its value is not read
    /// afterwards.
    /// </summary>
    [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern bool DeviceIoControl(
        SafeFileHandle hDevice,
        IoControlCode ioControlCode,
        IntPtr InBuffer,
        uint nInBufferSize,
        IntPtr OutBuffer,
        uint nOutBufferSize,
        ref uint pBytesReturned,
        [In] IntPtr pOverlapped
        );

    [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern bool EwfMgrActivateHORM(
        SafeFileHandle Handle
    );

    [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern bool EwfMgrDeactivateHORM(
        SafeFileHandle Handle
    );

    /// <summary>
    /// EntryPoint binds this C# name to the export EwfMgrIsHORMActivated. Because SetLastError is
    /// not set here, Marshal.GetLastWin32Error does not report a failure of this call.
    /// </summary>
    [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrIsHORMActivated", CharSet = CharSet.Auto)]
    static extern bool EwfMgIsHORMActivated(
        SafeFileHandle Handle
    );

    [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern bool EwfMgrEnable(
        SafeFileHandle Handle
    );

    [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern bool EwfMgrCommit(
        SafeFileHandle Handle
    );

    [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern bool EwfMgrDisable(
        SafeFileHandle Handle
    );

    [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern bool EwfMgrCommitAndDisableLive(
        SafeFileHandle Handle
    );

    /// <summary>
    /// CharSet.Unicode makes the volume path marshal as a UTF-16 string.
    /// </summary>
    [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern SafeFileHandle EwfMgrOpenProtected(
        string ProtectedVolume
    );

    [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern bool EwfMgrClose(
        SafeFileHandle Handle
    );

    /// <summary>
    /// Returns a pointer to a configuration block, or IntPtr.Zero on failure. The caller must free
    /// the block with LocalFree once it has read it.
    /// </summary>
    [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
    static extern IntPtr EwfMgrGetProtectedVolumeConfig(
        SafeFileHandle Handle
    );

    [DllImport("Kernel32", SetLastError = true)]
    private static extern IntPtr LocalFree(
        IntPtr ptr
    );

    /// <summary>
    /// Returns true only when the protected volume's configuration can be read and the 32-bit value
    /// at byte offset 4 of that block is zero. A failed query also returns false, so callers cannot
    /// tell "not protected" from "could not ask".
    /// </summary>
    static bool ParseEwfStatus(SafeFileHandle driveHandle)
    {
      IntPtr pVolume = EwfMgrGetProtectedVolumeConfig(driveHandle);
      if (pVolume == IntPtr.Zero)
      {
        Console.WriteLine("Error calling EwfMgrGetProtectedVolumeConfig: {0:X}.", Marshal.GetLastWin32Error());
        return false;
      }

      // The value must be copied out before the block is freed on the next line; reading after
      // LocalFree would touch released memory.
      int result = Marshal.ReadInt32(pVolume, 4);

      LocalFree(pVolume);
      return result == 0;
    }

    /// <summary>
    /// Builds a device path with no validation of the letter; for example, 'C' becomes \\.\C: and
    /// 'c' becomes \\.\c:.
    /// </summary>
    static string BuildDrivePathFromLetter(char driveLetter)
    {
      return @"\\.\" + driveLetter + @":";
    }

    /// <summary>
    /// A false result covers three cases: an unprotected volume, a handle that failed to open, and
    /// any exception. Each failure is logged to the console first.
    /// </summary>
    public static bool IsDriveProtected(char driveLetter)
    {
      SafeFileHandle driveHandle = null;
      try
      {
        driveHandle = EwfMgrOpenProtected(BuildDrivePathFromLetter(driveLetter));
        if (driveHandle.IsInvalid)
        {
          Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
          return false;
        }
        return ParseEwfStatus(driveHandle);
      }
      catch (Exception x)
      {
        Console.WriteLine("IsDriveProtected exception: {0}.", x.Message);
        return false;
      }
      finally
      {
        // The null-conditional is needed because an exception can occur before driveHandle is
        // assigned. Disposing here closes the protected-volume handle on every path, including the
        // early returns.
        driveHandle?.Dispose();
      }
    }

    /// <summary>
    /// On success the caller owns the returned handle, which keeps the volume locked and dismounted
    /// until it is passed to UnlockDrive or disposed. Every failure path disposes the handle itself
    /// and returns null, so a null result needs no cleanup.
    /// </summary>
    public static SafeFileHandle LockAndUnmountDrive(char driveLetter)
    {
      SafeFileHandle driveHandle = null;

      try
      {
        // FileMode.Open requires the volume to exist already. FileShare.ReadWrite lets the open
        // succeed while other handles to the volume are still open.
        driveHandle = CreateFile(BuildDrivePathFromLetter(driveLetter), FileAccess.Read, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, (FileAttributes)FileFlagNoBuffering, IntPtr.Zero);
        if (driveHandle.IsInvalid)
        {
          Console.WriteLine("CreateFile failed to open drive {0}: {1:X}", driveLetter, Marshal.GetLastWin32Error());
          return null;
        }

        uint returnBytes = 0;
        // The lock is taken before the dismount. If locking fails, the dismount is never attempted
        // and the handle is closed, which leaves the volume mounted.
        if (!DeviceIoControl(driveHandle, IoControlCode.FsctlLockVolume, IntPtr.Zero, 0, IntPtr.Zero, 0, ref returnBytes, IntPtr.Zero))
        {
          Console.WriteLine("Failed to lock drive {0}: {1:X}", driveLetter, Marshal.GetLastWin32Error());
          driveHandle.Dispose();
          return null;
        }
        // A dismount failure still disposes the handle, and closing the handle also releases the
        // lock taken just above.
        if (!DeviceIoControl(driveHandle, IoControlCode.FsctlDismountVolume, IntPtr.Zero, 0, IntPtr.Zero, 0, ref returnBytes, IntPtr.Zero))
        {
          Console.WriteLine("Failed to unmount drive {0}: {1:X}", driveLetter, Marshal.GetLastWin32Error());
          driveHandle.Dispose();
          return null;
        }
      }
      catch (Exception x)
      {
        Console.WriteLine("Error thrown in LockAndUnmountDrive for drive {0}: {1}", driveLetter, x.Message);
        driveHandle?.Dispose();
        return null;
      }

      // Only this path returns a live handle, and it is still holding the lock.
      return driveHandle;
    }

    /// <summary>
    /// Expects the handle returned by LockAndUnmountDrive. Whether the unlock succeeds, fails or
    /// throws, the handle is disposed in the finally block, so it cannot be reused afterwards.
    /// </summary>
    public static bool UnlockDrive(SafeFileHandle driveHandle)
    {
      // A null, invalid or already closed handle is rejected before any native call. On this path
      // nothing is disposed.
      if (driveHandle == null || driveHandle.IsInvalid || driveHandle.IsClosed)
      {
        Console.WriteLine("Invalid handle passed in UnlockDrive.");
        return false;
      }

      try
      {
        uint returnBytes = 0;
        if (!DeviceIoControl(driveHandle, IoControlCode.FsctlUnlockVolume, IntPtr.Zero, 0, IntPtr.Zero, 0, ref returnBytes, IntPtr.Zero))
        {
          Console.WriteLine("Failed to unlock drive: {0:X}", Marshal.GetLastWin32Error());
          return false;
        }
      }
      catch (Exception x)
      {
        Console.WriteLine("Error thrown in UnlockDrive {0}.", x.Message);
        return false;
      }
      finally
      {
        driveHandle.Dispose();
      }

      return true;
    }

    /// <summary>
    /// Opens the protected volume only to ask for its HORM state and closes it again. An open
    /// failure or an exception is reported as false, the same as an inactive state.
    /// </summary>
    public static bool IsHORMActivated(char driveLetter)
    {
      SafeFileHandle driveHandle = null;
      try
      {
        driveHandle = EwfMgrOpenProtected(BuildDrivePathFromLetter(driveLetter));
        if (driveHandle.IsInvalid)
        {
          Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
          return false;
        }

        return EwfMgIsHORMActivated(driveHandle);
      }
      catch (Exception x)
      {
        Console.WriteLine("EnsureHORMActivated exception: {0}.", x.Message);
        return false;
      }
      finally
      {
        driveHandle?.Dispose();
      }
    }

    /// <summary>
    /// Despite its name, this method only activates HORM through EwfMgrActivateHORM; it does not
    /// call EwfMgrEnable. It returns true without calling anything further when HORM is already
    /// active, so calling it twice is harmless.
    /// </summary>
    public static bool EnableEnhancedWriteFilter(char driveLetter)
    {
      SafeFileHandle driveHandle = null;
      try
      {
        driveHandle = EwfMgrOpenProtected(BuildDrivePathFromLetter(driveLetter));
        if (driveHandle.IsInvalid)
        {
          Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
          return false;
        }

        if (EwfMgIsHORMActivated(driveHandle))
        {
          // HORM already activated for this volume, so no need to reactivate.
          return true;
        }

        bool success = EwfMgrActivateHORM(driveHandle);
        if (!success)
          Console.WriteLine("EwfMgrActivateHORM failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
        return success;
      }
      catch (Exception x)
      {
        Console.WriteLine("EnsureHORMActivated exception: {0}.", x.Message);
        return false;
      }
      finally
      {
        driveHandle?.Dispose();
      }
    }

    /// <summary>
    /// First deactivates HORM if it is active, then commits and disables the filter on the live
    /// volume. Only the second step decides the result.
    /// </summary>
    public static bool DisableHORMAndUnprotectDrive(char driveLetter)
    {
      SafeFileHandle driveHandle = null;
      try
      {
        driveHandle = EwfMgrOpenProtected(BuildDrivePathFromLetter(driveLetter));
        if (driveHandle.IsInvalid)
        {
          Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
          return false;
        }


        // Short-circuit evaluation attempts deactivation only when HORM reports active. A failed
        // deactivation is logged but does not stop the method.
        if (EwfMgIsHORMActivated(driveHandle) &&
            !EwfMgrDeactivateHORM(driveHandle))
        {
          Console.WriteLine("EwfMgrDeactivateHORM failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
        }

        // Runs whether or not HORM was deactivated, so success can be returned even after a logged
        // deactivation failure.
        bool success = EwfMgrCommitAndDisableLive(driveHandle);
        if (!success)
          Console.WriteLine("EwfMgrCommitAndDisableLive failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
        return success;
      }
      catch (Exception x)
      {
        Console.WriteLine("DisableHORMAndUnprotectDrive exception: {0}.", x.Message);
        return false;
      }
      finally
      {
        driveHandle?.Dispose();
      }
    }

    /// <summary>
    /// Turns protection on with EwfMgrEnable and leaves HORM state untouched.
    /// </summary>
    public static bool ProtectDrive(char driveLetter)
    {
      SafeFileHandle driveHandle = null;
      try
      {
        driveHandle = EwfMgrOpenProtected(BuildDrivePathFromLetter(driveLetter));
        if (driveHandle.IsInvalid)
        {
          Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
          return false;
        }

        bool success = EwfMgrEnable(driveHandle);
        if (!success)
          Console.WriteLine("EwfMgrEnable failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
        return success;
      }
      catch (Exception x)
      {
        Console.WriteLine("ProtectDrive exception: {0}.", x.Message);
        return false;
      }
      finally
      {
        driveHandle?.Dispose();
      }
    }

    /// <summary>
    /// Passes true for bHibernate, so this method requests hibernation and does not sleep. When
    /// hibernation is reported unavailable, it only logs a message and returns.
    /// </summary>
    public static void Suspend()
    {
      try
      {
        if (!IsPwrHibernateAllowed())
          Console.WriteLine("Suspend not supported.");
        else if (!SetSuspendState(true, false, false))
          Console.WriteLine("Suspend failed.");
      }
      catch (Exception x)
      {
        Console.WriteLine("Error while trying to suspend: {0}.", x.Message);
      }
    }

    /// <summary>
    /// Requests sleep without checking IsPwrHibernateAllowed; a false return from the native call
    /// is only logged.
    /// </summary>
    public static void Sleep()
    {
      try
      {
        if (!SetSuspendState(false, false, false))
          Console.WriteLine("Sleep failed.");
      }
      catch (Exception x)
      {
        Console.WriteLine("Error while trying to sleep: {0}.", x.Message);
      }
    }

    public static void Restart()
    {
      try
      {
        // Runs shutdown.exe with -r to reboot, -f to force running applications closed and -t 0
        // for no delay. The call returns once the process has started, without waiting for it.
        Process.Start("shutdown.exe", "-r -f -t 0");
      }
      catch (Exception x)
      {
        Console.WriteLine("Error while trying to reboot: {0}.", x.Message);
      }
    }

    public static void PowerOff()
    {
      try
      {
        // Runs shutdown.exe with -p to turn the machine off at once and -f to force applications
        // closed. Only a failure to start the process is caught and logged.
        Process.Start("shutdown.exe", "-p -f");
      }
      catch (Exception x)
      {
        Console.WriteLine("Error while trying to power off: {0}.", x.Message);
      }
    }
  }
}
#pragma warning restore CA1028
#pragma warning restore CA1712
#pragma warning restore 1591
