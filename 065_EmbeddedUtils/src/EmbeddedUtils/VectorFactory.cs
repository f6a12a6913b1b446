/*
 * Wraps Win32 and Ewfapi.dll calls so a caller can query and change the write-filter state of a
 * volume by drive letter, lock and dismount a raw volume, and hibernate, sleep, reboot or power
 * off the machine. Each drive method builds a \\.\X: path with GetDrivePath, opens a handle, makes
 * one or two native calls and disposes the handle in a finally block. The one exception is
 * ResolveMethod, which returns its open, locked handle; EditTreeNode later unlocks and disposes
 * it. Failures are written to the console, with the Win32 error code in hex, and become false or
 * null rather than exceptions. The enums supply the control codes passed to the DeviceIoControl
 * import.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32.SafeHandles;

namespace PRIRORA.EmbeddedUtils
{
    /// <summary>
    /// Device type numbers as they appear in the top 16 bits of a Windows I/O control code; for
    /// example Disk = 7 shows up as the 0x0007 prefix of DiskGetDriveGeometry = 0x00070000.
    /// </summary>
    [System.Flags]
    enum DeviceType : uint
    {
        Beep = 0x00000001,
        CdRom = 0x00000002,
        CdRomFileSystem = 0x00000003,
        Controller = 0x00000004,
        Datalink = 0x00000005,
        Dfs = 0x00000006,
        Disk = 0x00000007,
        DiskFileSystem = 0x00000008,
        FileSystem = 0x00000009,
        InportPort = 0x0000000A,
        Keyboard = 0x0000000B,
        Mailslot = 0x0000000C,
        MidiIn = 0x0000000D,
        MidiOut = 0x0000000E,
        Mouse = 0x0000000F,
        MultiUncProvider = 0x00000010,
        NamedPipe = 0x00000011,
        Network = 0x00000012,
        NetworkBrowser = 0x00000013,
        NetworkFileSystem = 0x00000014,
        Null = 0x00000015,
        ParallelPort = 0x00000016,
        PhysicalNetcard = 0x00000017,
        Printer = 0x00000018,
        Scanner = 0x00000019,
        SerialMousePort = 0x0000001A,
        SerialPort = 0x0000001B,
        Screen = 0x0000001C,
        Sound = 0x0000001D,
        Streams = 0x0000001E,
        Tape = 0x0000001F,
        TapeFileSystem = 0x00000020,
        Transport = 0x00000021,
        Unknown = 0x00000022,
        Video = 0x00000023,
        VirtualDisk = 0x00000024,
        WaveIn = 0x00000025,
        WaveOut = 0x00000026,
        Port8042 = 0x00000027,
        NetworkRedirector = 0x00000028,
        Battery = 0x00000029,
        BusExtender = 0x0000002A,
        Modem = 0x0000002B,
        Vdm = 0x0000002C,
        MassStorage = 0x0000002D,
        Smb = 0x0000002E,
        Ks = 0x0000002F,
        Changer = 0x00000030,
        Smartcard = 0x00000031,
        Acpi = 0x00000032,
        Dvd = 0x00000033,
        FullscreenVideo = 0x00000034,
        DfsFileSystem = 0x00000035,
        DfsVolume = 0x00000036,
        Serenum = 0x00000037,
        Termsrv = 0x00000038,
        Ksec = 0x00000039,
        Fips = 0x0000003A,
        Infiniband = 0x0000003B,
        Vmbus = 0x0000003E,
        CryptProvider = 0x0000003F,
        Wpd = 0x00000040,
        Bluetooth = 0x00000041,
        MtComposite = 0x00000042,
        MtTransport = 0x00000043,
        Biometric = 0x00000044,
        Pmi = 0x00000045,
    }

    /// <summary>
    /// Complete 32-bit control codes passed straight to DeviceIoControl, each packing device type
    /// (bits 16–31), required access (bits 14–15), function number (bits 2–13) and transfer method
    /// (bits 0–1). Worked example: FsctlLockVolume = 0x00090018 gives device type 9 (FileSystem),
    /// access 0, function 0x18 &gt;&gt; 2 = 6 and method 0 (Buffered). The uint base type makes the
    /// value marshal as a 32-bit DWORD.
    /// </summary>
    [System.Flags]
    enum IoControlCode : uint
    {
        /// <summary>
        /// The *Base entries hold only a bare device type, not a usable code: 0x2D here matches
        /// DeviceType.MassStorage, and every Storage code below begins with 0x002D.
        /// </summary>
        StorageBase = 0x0000002D,
        StorageCheckVerify = 0x002D4800,
        StorageCheckVerify2 = 0x002D0800,
        StorageMediaRemoval = 0x002D4804,
        StorageEjectMedia = 0x002D4808,
        StorageLoadMedia = 0x002D480C,
        StorageLoadMedia2 = 0x002D080C,
        StorageReserve = 0x002D4810,
        StorageRelease = 0x002D4814,
        StorageFindNewDevices = 0x002D4818,
        StorageEjectionControl = 0x002D0940,
        StorageMcnControl = 0x002D0944,
        StorageGetMediaTypes = 0x002D0C00,
        StorageGetMediaTypesEx = 0x002D0C04,
        StorageResetBus = 0x002D5000,
        StorageResetDevice = 0x002D5004,
        StorageGetDeviceNumber = 0x002D1080,
        StoragePredictFailure = 0x002D1100,
        StorageObsoleteResetBus = 0x002DD000,
        StorageObsoleteResetDevice = 0x002DD004,
        /// <summary>
        /// Device type 7 (Disk); each Disk and Smart code below starts with 0x0007.
        /// </summary>
        DiskBase = 0x00000007,
        DiskGetDriveGeometry = 0x00070000,
        DiskGetPartitionInfo = 0x00074004,
        DiskSetPartitionInfo = 0x0007C008,
        DiskGetDriveLayout = 0x0007400C,
        DiskSetDriveLayout = 0x0007C010,
        DiskVerify = 0x00070014,
        DiskFormatTracks = 0x0007C018,
        DiskReassignBlocks = 0x0007C01C,
        DiskPerformance = 0x00070020,
        DiskIsWritable = 0x00070024,
        DiskLogging = 0x00070028,
        DiskFormatTracksEx = 0x0007C02C,
        DiskHistogramStructure = 0x00070030,
        DiskHistogramData = 0x00070034,
        DiskHistogramReset = 0x00070038,
        DiskRequestStructure = 0x0007003C,
        DiskRequestData = 0x00070040,
        DiskControllerNumber = 0x00070044,
        SmartGetVersion = 0x00074080,
        SmartSendDriveCommand = 0x0007C084,
        SmartRcvDriveData = 0x0007C088,
        DiskUpdateDriveSize = 0x0007C0C8,
        DiskGrowPartition = 0x0007C0D0,
        DiskGetCacheInformation = 0x000740D4,
        DiskSetCacheInformation = 0x0007C0D8,
        DiskDeleteDriveLayout = 0x0007C100,
        DiskFormatDrive = 0x0007C3CC,
        DiskSenseDevice = 0x000703E0,
        DiskCheckVerify = 0x00074800,
        DiskMediaRemoval = 0x00074804,
        DiskEjectMedia = 0x00074808,
        DiskLoadMedia = 0x0007480C,
        DiskReserve = 0x00074810,
        DiskRelease = 0x00074814,
        DiskFindNewDevices = 0x00074818,
        DiskGetMediaTypes = 0x00070C00,
        /// <summary>
        /// Device type 0x30 (Changer); the codes below share the 0x0030 prefix.
        /// </summary>
        ChangerBase = 0x00000030,
        ChangerGetParameters = 0x00304000,
        ChangerGetStatus = 0x00304004,
        ChangerGetProductData = 0x00304008,
        ChangerSetAccess = 0x0030C010,
        ChangerGetElementStatus = 0x0030C014,
        ChangerInitializeElementStatus = 0x00304018,
        ChangerSetPosition = 0x0030401C,
        ChangerExchangeMedium = 0x00304020,
        ChangerMoveMedium = 0x00304024,
        ChangerReinitializeTransport = 0x00304028,
        ChangerQueryVolumeTags = 0x0030C02C,
        /// <summary>
        /// File system codes share device type 9. Access bits vary: FsctlSetCompression =
        /// 0x0009C040 has 0xC000 set, meaning both read and write access are required on the
        /// handle.
        /// </summary>
        FsctlRequestOplockLevel1 = 0x00090000,
        FsctlRequestOplockLevel2 = 0x00090004,
        FsctlRequestBatchOplock = 0x00090008,
        FsctlOplockBreakAcknowledge = 0x0009000C,
        FsctlOpbatchAckClosePending = 0x00090010,
        FsctlOplockBreakNotify = 0x00090014,
        FsctlLockVolume = 0x00090018,
        FsctlUnlockVolume = 0x0009001C,
        FsctlDismountVolume = 0x00090020,
        FsctlIsVolumeMounted = 0x00090028,
        FsctlIsPathnameValid = 0x0009002C,
        FsctlMarkVolumeDirty = 0x00090030,
        FsctlQueryRetrievalPointers = 0x0009003B,
        FsctlGetCompression = 0x0009003C,
        FsctlSetCompression = 0x0009C040,
        FsctlMarkAsSystemHive = 0x0009004F,
        FsctlOplockBreakAckNo2 = 0x00090050,
        FsctlInvalidateVolumes = 0x00090054,
        FsctlQueryFatBpb = 0x00090058,
        FsctlRequestFilterOplock = 0x0009005C,
        FsctlFileSystemGetStatistics = 0x00090060,
        FsctlGetNtfsVolumeData = 0x00090064,
        FsctlGetNtfsFileRecord = 0x00090068,
        FsctlGetVolumeBitmap = 0x0009006F,
        FsctlGetRetrievalPointers = 0x00090073,
        FsctlMoveFile = 0x00090074,
        FsctlIsVolumeDirty = 0x00090078,
        FsctlGetHfsInformation = 0x0009007C,
        FsctlAllowExtendedDasdIo = 0x00090083,
        FsctlReadPropertyData = 0x00090087,
        FsctlWritePropertyData = 0x0009008B,
        FsctlFindFilesBySid = 0x0009008F,
        FsctlDumpPropertyData = 0x00090097,
        FsctlSetObjectId = 0x00090098,
        FsctlGetObjectId = 0x0009009C,
        FsctlDeleteObjectId = 0x000900A0,
        FsctlSetReparsePoint = 0x000900A4,
        FsctlGetReparsePoint = 0x000900A8,
        FsctlDeleteReparsePoint = 0x000900AC,
        FsctlEnumUsnData = 0x000900B3,
        FsctlSecurityIdCheck = 0x000940B7,
        FsctlReadUsnJournal = 0x000900BB,
        FsctlSetObjectIdExtended = 0x000900BC,
        FsctlCreateOrGetObjectId = 0x000900C0,
        FsctlSetSparse = 0x000900C4,
        FsctlSetZeroData = 0x000980C8,
        FsctlQueryAllocatedRanges = 0x000940CF,
        FsctlEnableUpgrade = 0x000980D0,
        FsctlSetEncryption = 0x000900D7,
        FsctlEncryptionFsctlIo = 0x000900DB,
        FsctlWriteRawEncrypted = 0x000900DF,
        FsctlReadRawEncrypted = 0x000900E3,
        FsctlCreateUsnJournal = 0x000900E7,
        FsctlReadFileUsnData = 0x000900EB,
        FsctlWriteUsnCloseRecord = 0x000900EF,
        FsctlExtendVolume = 0x000900F0,
        FsctlQueryUsnJournal = 0x000900F4,
        FsctlDeleteUsnJournal = 0x000900F8,
        FsctlMarkHandle = 0x000900FC,
        FsctlSisCopyFile = 0x00090100,
        FsctlSisLinkFiles = 0x0009C104,
        FsctlHsmMsg = 0x0009C108,
        FsctlNssControl = 0x0009810C,
        FsctlHsmData = 0x0009C113,
        FsctlRecallFile = 0x00090117,
        FsctlNssRcontrol = 0x00094118,
        /// <summary>
        /// Video codes use device type 0x23 (Video).
        /// </summary>
        VideoQuerySupportedBrightness = 0x00230494,
        VideoQueryDisplayBrightness = 0x00230498,
        VideoSetDisplayBrightness = 0x0023049C,
    }

    /// <summary>
    /// Values of the two low bits of a control code. For example FsctlQueryRetrievalPointers =
    /// 0x0009003B ends in binary 11, which is Neither.
    /// </summary>
    [System.Flags]
    enum TransferMethod : uint
    {
        Buffered = 0,
        InDirect = 0x00000001,
        OutDirect = 0x00000002,
        Neither = 0x00000003,
    }

    public class VectorFactory
    {
        /// <summary>
        /// FILE_FLAG_NO_BUFFERING. It is cast to FileAttributes because CreateFile takes attributes
        /// and flags in the same DWORD parameter.
        /// </summary>
        const uint FileFlagNoBuffering = 0x20000000;
        
        /// <summary>
        /// Passing true for hibernate requests hibernation and false requests sleep. SetLastError
        /// lets a failure be read through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("Powrprof.dll", SetLastError = true)]
        static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);
        
        /// <summary>
        /// Declared without SetLastError, so no last-error value is captured after this call.
        /// </summary>
        [DllImport("Powrprof.dll")]
        static extern bool IsPwrHibernateAllowed();
        
        /// <summary>
        /// The .NET enums are marshalled as raw 32-bit values. FileMode.Open is 3, the same value
        /// as OPEN_EXISTING, and FileShare.ReadWrite is 3, the same as FILE_SHARE_READ |
        /// FILE_SHARE_WRITE.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern SafeFileHandle CreateFile(string fileName, [MarshalAs(UnmanagedType.U4)] FileAccess access, [MarshalAs(UnmanagedType.U4)] FileShare share, IntPtr securityAttributes, [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition, [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes, IntPtr templateFile);

        /// <summary>
        /// Every call in this class passes IntPtr.Zero for overlapped, so each call is synchronous
        /// and returns only when the request completes.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool DeviceIoControl(SafeFileHandle device, IoControlCode ioControlCode, IntPtr inBuffer, UInt32 inBufferSize, IntPtr outBuffer, UInt32 outBufferSize, ref UInt32 bytesReturned, IntPtr overlapped);
        
        [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool EwfMgrActivateHORM(SafeFileHandle device);
        
        [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool EwfMgrDeactivateHORM(SafeFileHandle device);
        
        /// <summary>
        /// Unlike the other Ewfapi imports it lacks SetLastError, so a later GetLastWin32Error does
        /// not reflect this call.
        /// </summary>
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrIsHORMActivated", CharSet = CharSet.Auto)]
        static extern bool EwfMgrIsHORMActivated(SafeFileHandle device);
        
        [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool EwfMgrEnable(SafeFileHandle device);
        
        [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool EwfMgrCommit(SafeFileHandle device);
        
        [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool EwfMgrDisable(SafeFileHandle device);
        
        [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool EwfMgrCommitAndDisableLive(SafeFileHandle device);
        
        /// <summary>
        /// CharSet.Unicode passes the volume path as a wide string. On failure the result is an
        /// invalid handle, which every caller tests with IsInvalid.
        /// </summary>
        [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern SafeFileHandle EwfMgrOpenProtected(string volumeName);
        
        [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool EwfMgrClose(SafeFileHandle device);
        
        /// <summary>
        /// Returns an unmanaged block or IntPtr.Zero on failure; IsProtectionEnabled frees the
        /// block with LocalFree after reading it.
        /// </summary>
        [DllImport("Ewfapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern IntPtr EwfMgrGetProtectedVolumeConfig(SafeFileHandle device);
        
        [DllImport("Kernel32", SetLastError = true)]
        static extern IntPtr LocalFree(IntPtr memory);

        /// <summary>
        /// Returns true only when the configuration block is obtained and its Int32 at byte offset
        /// 4 is zero. A failed query also returns false, so a caller cannot tell a failed query
        /// from a nonzero state.
        /// </summary>
        static bool IsProtectionEnabled(SafeFileHandle device)
        {
            IntPtr config = EwfMgrGetProtectedVolumeConfig(device);
            if (config == IntPtr.Zero)
            {
                Console.WriteLine("Error calling EwfMgrGetProtectedVolumeConfig: {0:X}.", Marshal.GetLastWin32Error());
                return false;
            }
            // The field is read before LocalFree, because the block must not be touched once it is
            // freed.
            Int32 state = Marshal.ReadInt32(config, 4);
            LocalFree(config);
            return (state == 0);
        }

        /// <summary>
        /// Example: 'D' gives \\.\D:, the device-namespace path of the volume itself rather than
        /// its root directory. The character is not validated.
        /// </summary>
        static string GetDrivePath(char driveLetter)
        {
            return @"\\.\" + driveLetter + ":";
        }
        
        /// <summary>
        /// Opens the protected volume and returns IsProtectionEnabled's answer. It returns false
        /// when the open fails, when an exception is caught, or when the state field is nonzero.
        /// </summary>
        public static bool CheckView(char driveLetter)
        {
            SafeFileHandle handle = null;
            try
            {
                // If EwfMgrOpenProtected throws, handle stays null and the finally block skips
                // disposal.
                handle = EwfMgrOpenProtected(GetDrivePath(driveLetter));
                if (handle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
                    return false;
                }
                // The return inside try still runs the finally block, so the handle is disposed
                // only after IsProtectionEnabled has used it.
                return IsProtectionEnabled(handle);
            }
            catch (Exception ex)
            {
                Console.WriteLine("IsDriveProtected exception: {0}.", ex.Message);
            }
            finally
            {
                if (handle != null)
                {
                    handle.Dispose();
                }
            }
            // Reached only after an exception has been caught and logged.
            return false;
        }
        
        /// <summary>
        /// Opens the volume read-only and unbuffered, then locks it, then dismounts it. On success
        /// the caller owns the returned open handle and is expected to pass it to EditTreeNode to
        /// unlock and close it. Every failure path disposes the handle and returns null.
        /// </summary>
        public static SafeFileHandle ResolveMethod(char driveLetter)
        {
            SafeFileHandle handle = null;
            
            try
            {
                
                // Sharing ReadWrite lets this open succeed even when other handles to the volume
                // exist. Those other handles then surface as a failure of the lock call below.
                handle = CreateFile(GetDrivePath(driveLetter), FileAccess.Read, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, (FileAttributes)FileFlagNoBuffering, IntPtr.Zero);

                if (handle.IsInvalid)
                {
                    Console.WriteLine("CreateFile failed to open drive {0}: {1:X}", driveLetter, Marshal.GetLastWin32Error());
                    return null;
                }

                // One counter serves both calls. Neither call has an output buffer, so its value
                // is never read.
                UInt32 bytesReturned = 0;
                // Locking must come before dismounting, so that the volume is dismounted only
                // while this handle holds exclusive access.
                if (!DeviceIoControl(handle, IoControlCode.FsctlLockVolume, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
                {
                    Console.WriteLine("Failed to lock drive {0}: {1:X}", driveLetter, Marshal.GetLastWin32Error());
                    handle.Dispose();
                    return null;
                }
                // After the dismount the handle stays open and the lock stays held. The lock is
                // released only by EditTreeNode or by closing the handle.
                if (!DeviceIoControl(handle, IoControlCode.FsctlDismountVolume, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
                {
                    Console.WriteLine("Failed to unmount drive {0}: {1:X}", driveLetter, Marshal.GetLastWin32Error());
                    handle.Dispose();
                    return null;
                }                
            }
            catch (Exception e)
            {
                Console.WriteLine("Error thrown in LockAndUnmountDrive for drive {0}: {1}", driveLetter, e.Message);
                // handle is null if CreateFile itself threw; otherwise the handle opened before
                // the exception is released here.
                if (handle != null)
                {
                    handle.Dispose();
                }
                return null;
            }

            return handle;
        }
        
        /// <summary>
        /// Unlocks a volume handle obtained from ResolveMethod. A null, invalid or closed handle is
        /// rejected without being touched. Any other handle is disposed in the finally block
        /// whether the unlock succeeds or fails, so the caller must not use it after this call.
        /// </summary>
        public static bool EditTreeNode(SafeFileHandle driveHandle)
        {
            if ((driveHandle == null) || (driveHandle.IsInvalid) || (driveHandle.IsClosed))
            {
                Console.WriteLine("Invalid handle passed in UnlockDrive.");
                return false;
            }

            try
            {
                UInt32 bytesReturned = 0;
                // No buffers are involved, so only the Boolean result matters.
                if (!DeviceIoControl(driveHandle, IoControlCode.FsctlUnlockVolume, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
                {
                    Console.WriteLine("Failed to unlock drive: {0:X}", Marshal.GetLastWin32Error());
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error thrown in UnlockDrive {0}.", ex.Message);
                return false;
            }
            finally
            {
                // Closing the handle also ends its hold on the volume, even when the unlock call
                // failed.
                driveHandle.Dispose();
            }
            return true;
        }
        
        /// <summary>
        /// Reports whether HORM is activated on the volume without changing it. It also returns
        /// false when the open fails or an exception is caught.
        /// </summary>
        public static bool AllocateForm(char driveLetter)
        {
            SafeFileHandle handle = null;
            try
            {
                handle = EwfMgrOpenProtected(GetDrivePath(driveLetter));
                if (handle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
                    return false;
                }                
                // The handle is disposed in finally after this value is computed. Because the
                // import lacks SetLastError, a false result carries no error code.
                return EwfMgrIsHORMActivated(handle);
            }
            catch (Exception ex)
            {
                Console.WriteLine("EnsureHORMActivated exception: {0}.", ex.Message);
                return false;
            }
            finally
            {
                if (handle != null)
                {
                    handle.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Ensures HORM is active on the volume. It returns true at once when it already is;
        /// otherwise it activates HORM and returns that call's result.
        /// </summary>
        public static bool EditBitmap(char driveLetter)
        {
            SafeFileHandle handle = null;
            try
            {
                handle = EwfMgrOpenProtected(GetDrivePath(driveLetter));
                if (handle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
                    return false;
                }

                // The early return makes repeated calls harmless: activation is attempted only
                // when the check reports HORM inactive.
                if (EwfMgrIsHORMActivated(handle))
                {
                    return true;
                }

                // Activate the HORM 
                bool result = EwfMgrActivateHORM(handle);
                if (!result)
                {
                    Console.WriteLine("EwfMgrActivateHORM failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
                }
                
                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine("EnsureHORMActivated exception: {0}.", e.Message);
                return false;
            }
            finally
            {
                if (handle != null)
                {
                    handle.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Turns HORM off if it is active, then commits the overlay and disables protection on the
        /// live system. A failed deactivation is only logged and the commit still runs. The return
        /// value reflects only EwfMgrCommitAndDisableLive.
        /// </summary>
        public static bool BatchBuildProcess(char driveLetter)
        {
            SafeFileHandle file = null;
            
            try
            {
                file = EwfMgrOpenProtected(GetDrivePath(driveLetter));
                if (file.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
                    return false;
                }

                if (EwfMgrIsHORMActivated(file))
                {
                    if (!EwfMgrDeactivateHORM(file))
                    {
                        Console.WriteLine("EwfMgrDeactivateHORM failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
                    }
                }

                // Runs whether HORM was inactive, deactivated successfully, or failed to
                // deactivate.
                bool b = EwfMgrCommitAndDisableLive(file);
                if (!b)
                {
                    Console.WriteLine("EwfMgrCommitAndDisableLive failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
                }
                
                return b;
            }
            catch (Exception e)
            {
                Console.WriteLine("DisableHORMAndUnprotectDrive exception: {0}.", e.Message);
                return false;
            }
            finally
            {
                if (file != null)
                {
                    file.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Calls EwfMgrEnable on the volume and returns its result. Open failures and exceptions
        /// return false.
        /// </summary>
        public static bool CopyStore(char driveLetter)
        {
            SafeFileHandle handle = null;
            try
            {
                handle = EwfMgrOpenProtected(GetDrivePath(driveLetter));
                if (handle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
                    return false;
                }
                
                // Protect the drive.
                bool result = EwfMgrEnable(handle);
                if (!result)
                {
                    Console.WriteLine("EwfMgrEnable failed for drive {0}: {1:X}.", driveLetter, Marshal.GetLastWin32Error());
                }
                
                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine("ProtectDrive exception: {0}.", e.Message);
                return false;
            }
            finally
            {
                if (handle != null)
                {
                    handle.Dispose();
                }
            }
        }
                
        /// <summary>
        /// Hibernates the machine, but only after IsPwrHibernateAllowed reports that hibernation is
        /// available. forceCritical and disableWakeEvent are both false, so wake events stay
        /// enabled. An unsupported system or a failed request is only logged.
        /// </summary>
        public static void NavigateTeltanex()
        {
            try
            {
                // The else-if makes the suspend request depend on this check; when hibernation is
                // unsupported, nothing further is attempted.
                if (!IsPwrHibernateAllowed())
                {
                    Console.WriteLine("Suspend not supported.");
                }
                else if (!SetSuspendState(true, false, false))
                {
                    Console.WriteLine("Suspend failed.");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while trying to suspend: {0}.", e.Message);
            }
        }
        
        /// <summary>
        /// Requests sleep (hibernate = false) without any prior support check; a false result or
        /// exception is only logged.
        /// </summary>
        public static void ReduceMethod()
        {
            try
            {
                if (!SetSuspendState(false, false, false))
                {
                    Console.WriteLine("Sleep failed.");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while trying to sleep: {0}.", e.Message);
            }
        }
        
        /// <summary>
        /// Starts shutdown.exe with -r -f -t 0, which restarts at once and forces running
        /// applications closed. Process.Start returns once the process is launched, so the catch
        /// covers only a failure to start it.
        /// </summary>
        public static void RegisterTemplate()
        {
            try
            {
                Process.Start("shutdown.exe", "-r -f -t 0");
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while trying to reboot: {0}.", e.Message);
            }
        }
        
        /// <summary>
        /// Starts shutdown.exe with -p -f, which turns the machine off at once and forces
        /// applications closed. As with the reboot, only a failure to launch the process is caught.
        /// </summary>
        public static void DisconnectStub()
        {
            try
            {
                Process.Start("shutdown.exe", "-p -f");
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while trying to power off: {0}.", e.Message);
            }
        }
    }
}
