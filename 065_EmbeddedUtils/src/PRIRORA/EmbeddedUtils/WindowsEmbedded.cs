/*
 * Static helpers for a Windows embedded device that query and change write-filter protection per
 * drive letter through Ewfapi, manage HORM activation, lock and dismount volumes with
 * DeviceIoControl, and request hibernate, sleep, reboot or power-off. Each write-filter helper
 * builds a \\.\X: path from the drive letter, opens a protected-volume handle, makes one or two
 * Ewfapi calls on it and disposes the handle in a finally block. LockAndUnmountDrive and
 * UnlockDrive work as a pair: the first returns a still-open locked, dismounted volume handle that
 * the caller must later pass to the second, which unlocks and disposes it. Every public method
 * catches exceptions, writes the problem and any Win32 error code in hex to the console, and
 * reports failure as false, null or silently, so callers never see an exception.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PRIRORA.EmbeddedUtils
{
    /// <summary>
    /// Holds no instance state; every member is static, so the class is used without creating an
    /// instance.
    /// </summary>
    public class WindowsEmbedded
    {
        /// <summary>
        /// Win32 flag that opens the volume without system caching; it is cast to FileAttributes
        /// below because CreateFile marshals that parameter as a raw 32-bit value, so bits outside
        /// the FileAttributes enum still reach the OS unchanged.
        /// </summary>
        private const UInt32 FILE_FLAG_NO_BUFFERING = 0x20000000;
        
        #region DLLImports
        #region PowerControl
        /// <summary>
        /// SetLastError lets a caller read the failure code with Marshal.GetLastWin32Error; in the
        /// Win32 function the first argument selects hibernation (true) or sleep (false), whatever
        /// the parameter names here say.
        /// </summary>
        [DllImport ("Powrprof.dll", SetLastError = true)]
        static extern bool SetSuspendState(bool retryerror, bool ErrorDetail, bool pErrorDetail);

        /// <summary>
        /// Returns whether the system reports hibernation as available; Suspend checks it before
        /// asking to hibernate.
        /// </summary>
        [DllImport("Powrprof.dll")]
        static extern bool IsPwrHibernateAllowed();
        #endregion

        #region Unlock partition
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern SafeFileHandle CreateFile(
            string lpFileName,
            [MarshalAs (UnmanagedType.U4)] FileAccess dwDesiredAccess,
            [MarshalAs (UnmanagedType.U4)] FileShare dwShareMode,
            IntPtr lpSecurityAttributes,
            [MarshalAs (UnmanagedType.U4)] FileMode dwCreationDisposition,
            [MarshalAs (UnmanagedType.U4)] FileAttributes dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        /// <summary>
        /// Used here only with no input or output buffers; lpBytesReturned is passed by ref because
        /// Win32 requires a real pointer for it when lpOverlapped is null, as it is in every call
        /// in this class.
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

        [Flags]
        private enum IoctlMethod : uint
        {
            Buffered = 0,
            InDirect = 1,
            OutDirect = 2,
            Neither = 3
        }

        /// <summary>
        /// Each member is a complete 32-bit control code passed straight as the dwIoControlCode
        /// argument of DeviceIoControl, not a value to be combined with others.
        /// </summary>
        [Flags]
        private enum IoControlCode : uint
        {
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
            VideoQuerySupportedBrightness = 0x230494,
            VideoQueryDisplayBrightness = 0x230498,
            VideoSetDisplayBrightness = 0x23049C
        }

        [Flags]
        private enum FileDevice : uint
        {
            Beep = 1,
            CdRom = 2,
            CdRomFileSystem = 3,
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
            TermSrv = 56,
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
            Pmi = 69
        }
        #endregion

        #region UWFController
        /// <summary>
        /// These Ewfapi functions all take the protected-volume handle returned by
        /// EwfMgrOpenProtected and return false on failure, with the reason available through
        /// Marshal.GetLastWin32Error where SetLastError is set.
        /// </summary>
        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool EwfMgrActivateHORM(SafeFileHandle hVolume);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool EwfMgrDeactivateHORM(SafeFileHandle hVolume);

        /// <summary>
        /// The C# name differs from the exported one, so EntryPoint maps it; without SetLastError a
        /// later GetLastWin32Error would not reflect this call.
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
        #endregion

        #region FBWFController
        /// <summary>
        /// CharSet.Unicode marshals the path as UTF-16; an unusable result shows up as an invalid
        /// SafeFileHandle rather than an exception.
        /// </summary>
        [DllImport("Ewfapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern SafeFileHandle EwfMgrOpenProtected(string szVolume);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool EwfMgrClose(SafeFileHandle hVolume);

        /// <summary>
        /// Returns a system-allocated configuration buffer or IntPtr.Zero on failure; the caller
        /// owns the buffer and must release it with LocalFree.
        /// </summary>
        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr EwfMgrGetProtectedVolumeConfig(SafeFileHandle hVolume);

        /// <summary>
        /// Frees a buffer allocated by the system.
        /// </summary>
        [DllImport("Kernel32", SetLastError = true)]
        static extern IntPtr LocalFree(IntPtr hMem);
        #endregion
        #endregion

        /// <summary>
        /// Returns true only when the config buffer was obtained and its state field is zero; a
        /// failed query and an unprotected volume both give false, so callers cannot tell them
        /// apart.
        /// </summary>
        static bool GetFBWFDriveConfig(SafeFileHandle hVolume)
        {
            IntPtr pVolumeConfig = EwfMgrGetProtectedVolumeConfig(hVolume);
            
            // On failure nothing was allocated, so the method returns before LocalFree is reached.
            if (pVolumeConfig == IntPtr.Zero) {
                Console.WriteLine("Error calling EwfMgrGetProtectedVolumeConfig: {0:X}.", 
                        Marshal.GetLastWin32Error());
                return false;
            }

            // The volume state follows the type field; a state of zero means protection is enabled.
            int state = Marshal.ReadInt32(pVolumeConfig, 4);
                   
            // The state is copied into a local before freeing, so the buffer is never read after
            // release; skipping this call would leak one buffer per query.
            LocalFree(pVolumeConfig);
            return state == 0;
        }

        /// <summary>
        /// Gets the string that corresponds to the volume letter that resolves UWF API calls.
        /// </summary>
        /// <param name="drive">Character value of the drive letter.</param>
        static string GetUWFDrivePath(char drive)
        {
            // Builds the device path for a drive letter, for example 'C' becomes \\.\C:; the
            // character is not checked, so any char yields a path and a bad letter only fails
            // later when the volume is opened.
            return @"\\.\" + drive + ":";
        }

        /// <summary>
        /// Checks whether a drive is under write-filter protection.
        /// </summary>
        /// <param name="drive">The drive to check.</param>
        /// <returns>True if the drive is protected.</returns>
        public static bool IsDriveProtected(char drive)
        {
            // Starts as null so the finally block can tell whether EwfMgrOpenProtected ever
            // returned, for example when the DLL cannot be loaded and the call throws.
            SafeFileHandle   hVolume = null;

            try
            {
                hVolume = EwfMgrOpenProtected(GetUWFDrivePath(drive));
                
                // An invalid handle is still an object and is disposed in finally; the logged code
                // comes from the failed open.
                if (hVolume.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", 
                        drive, Marshal.GetLastWin32Error());
                    return false;
                }
                // The result is returned from inside try, yet finally still runs first, so the
                // handle is closed after the config has been read.
                return GetFBWFDriveConfig(hVolume);
            }
            catch (Exception e)
            {
                Console.WriteLine("IsDriveProtected exception: {0}.", e.Message);
            }
            finally
            {
                if (hVolume != null)
                {
                    hVolume.Dispose();
                }
            }
            // Reached only when an exception was caught, so exceptions also read as not protected.
            return false;
        }

        /// <summary>
        /// Try to lock and unmount a drive for subsequent unlocking and virtual remount.
        /// </summary>
        /// <param name="drive">The drive that the app expects to be locked and unmounted.</param>
        /// <returns>The handle to the locked and unmounted drive, or null on failure.</returns>
        public static SafeFileHandle LockAndUnmountDrive(char drive)
        {
            // Stays null until CreateFile returns, so the catch block only disposes a handle that
            // actually exists.
            SafeFileHandle hVol = null;
            // Receives the byte count required by DeviceIoControl; no call here produces output,
            // so the value is never read.
            UInt32 bytesReturned = 0;

            try
            {
                // Opens the volume itself, not a file on it; shared read/write access lets other
                // processes keep their handles, though any open files on the volume can make the
                // lock below fail.
                hVol = CreateFile(
                    // per MDSN: The path to the volume to dismount has the form \\.\X:, where X is the drive letter of the volume
                    // must be string
                    @"\\.\" + drive + ":",
                    // desired access
                    FileAccess.Read,
                    // ability to open/look/share file from other processes
                    FileShare.ReadWrite,
                    // security attributes
                    IntPtr.Zero,
                    // structural behaviour when file doesn't exist
                    FileMode.Open,
                    // Attributes (encryption, compression, ...)Flags (write-through caching, ...)
                    
                    (FileAttributes) FILE_FLAG_NO_BUFFERING,
                    IntPtr.Zero);

                // A failed open returns an invalid handle rather than null, so IsInvalid is the
                // check that matters here.
                if (hVol.IsInvalid)
                {
                    Console.WriteLine("CreateFile failed to open drive {0}: {1:X}", drive, Marshal.GetLastWin32Error());
                    return null;
                }

                // The volume must be locked before it is dismounted; if the lock fails the handle
                // is disposed and null returned, so a caller holds no handle on any failure path.
                if (!DeviceIoControl(hVol, IoControlCode.FsctlLockVolume, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
                {
                    Console.WriteLine("Failed to lock drive {0}: {1:X}", drive, Marshal.GetLastWin32Error());
                    // Each failure path releases the handle itself because the caller receives
                    // null and has nothing to dispose.
                    hVol.Dispose();
                    return null;
                }

                // After the drive has been locked and control returned to the application, direct the operating system to unmount the file system.
                if (!DeviceIoControl(hVol, IoControlCode.FsctlDismountVolume, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
                {
                    Console.WriteLine("Failed to unmount drive {0}: {1:X}", drive, Marshal.GetLastWin32Error());
                    hVol.Dispose();
                    return null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error thrown in LockAndUnmountDrive for drive {0}: {1}", drive, e.Message);
                if (hVol != null)
                    hVol.Dispose();
                return null;
            }
            // On success ownership of the open handle passes to the caller; the volume stays
            // locked for as long as the handle is open, until UnlockDrive unlocks and disposes it.
            return hVol;
        }

        /// <summary>
        /// Tries to unlock a locked drive and releases its handle.
        /// </summary>
        /// <param name="handle">The handle returned from the function that locked and unmounted the drive.</param>
        /// <returns>True if the drive was unlocked.</returns>
        public static bool UnlockDrive(SafeFileHandle handle)
        {
            // Rejects handles that were never opened or were already disposed, for example one
            // passed to UnlockDrive twice; this early return does not dispose, since there is
            // nothing usable to release.
            if (handle == null || handle.IsInvalid || handle.IsClosed)
            {
                Console.WriteLine("Invalid handle passed in UnlockDrive.");
                return false;
            }

            try
            {
                UInt32 bytesReturned = 0;

                // Unlocks through the same handle that took the lock; the volume is not remounted
                // explicitly here.
                if (!DeviceIoControl(handle, IoControlCode.FsctlUnlockVolume, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
                {
                    Console.WriteLine("Failed to unlock drive: {0:X}", Marshal.GetLastWin32Error());
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error thrown in UnlockDrive {0}.", e.Message);
                return false;
            }
            finally
            {
                // The handle is disposed whether the unlock succeeded, failed or threw, so the
                // caller must not use it again after this call.
                handle.Dispose();
            }
            // Reached only when DeviceIoControl succeeded and no exception occurred.
            return true;
        }

        /// <summary>
        /// Reports whether HORM is active on the drive's protected volume; an open failure or an
        /// exception also gives false, so false does not prove HORM is off.
        /// </summary>
        public static bool IsHORMActivated(char drive)
        {
            SafeFileHandle hVolume = null;
            try
            {
                // Open the protected volume for the drive
                hVolume = EwfMgrOpenProtected(GetUWFDrivePath(drive));

                if (hVolume.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", 
                        drive, Marshal.GetLastWin32Error());
                    return false;
                }

                // Returned from inside try; finally disposes the handle after the query completes.
                return EwfMgIsHORMActivated(hVolume);
            }
            catch (Exception e)
            {
                Console.WriteLine("EnsureHORMActivated exception: {0}.", e.Message);
                return false;
            }
            finally
            {
                if (hVolume != null)
                    hVolume.Dispose();
            }
        }

        /// <summary>
        /// Idempotent: if HORM is already active it returns true without calling the activate
        /// function, so repeated calls are harmless.
        /// </summary>
        public static bool EnsureHORMActivated(char drive)
        {
            SafeFileHandle hVolume = null;
            try
            {
                // Open the protected volume for the drive
                hVolume = EwfMgrOpenProtected(GetUWFDrivePath(drive));

                if (hVolume.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.",
                        drive, Marshal.GetLastWin32Error());
                    return false;
                }

                // Checking first avoids asking Ewfapi to activate HORM when it is already active.
                if (EwfMgIsHORMActivated(hVolume))
                    return true;

                // The result is the activation call's own success flag; its error code is logged
                // before the handle is closed.
                var success = EwfMgrActivateHORM(hVolume);

                if (!success)
                {
                    Console.WriteLine("EwfMgrActivateHORM failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                }
                return success;
            }
            catch (Exception e)
            {
                Console.WriteLine("EnsureHORMActivated exception: {0}.", e.Message);
                return false;
            }
            finally
            {
                if (hVolume != null)
                    hVolume.Dispose();
            }
        }

        /// <summary>
        /// Turns HORM off if needed, then commits changes and disables live protection on the same
        /// handle; the return value reflects only the commit-and-disable step.
        /// </summary>
        public static bool DisableHORMAndUnprotectDrive(char drive)
        {
            SafeFileHandle hVolume = null;
            try
            {
                // Open the protected volume for the drive
                hVolume = EwfMgrOpenProtected(GetUWFDrivePath(drive));

                if (hVolume.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", 
                        drive, Marshal.GetLastWin32Error());
                    return false;
                }

                // Deactivate HORM if it is active.
                if (EwfMgIsHORMActivated(hVolume))
                {
                    // A failed HORM deactivation is only logged; the method still goes on to
                    // commit and disable, so it can return true while HORM stays active.
                    if (!EwfMgrDeactivateHORM(hVolume))
                    {
                        Console.WriteLine("EwfMgrDeactivateHORM failed for drive {0}: {1:X}.", 
                            drive, Marshal.GetLastWin32Error());
                    }
                }

                // Commit the changes and disable live protection of the designated drive.
                var success = EwfMgrCommitAndDisableLive(hVolume);

                // The error code is read right after the failed call so no other Win32 call can
                // overwrite it.
                if (!success)
                {
                    Console.WriteLine("EwfMgrCommitAndDisableLive failed for drive {0}: {1:X}.", 
                        drive, Marshal.GetLastWin32Error());
                }
                return success;
            }
            catch (Exception e)
            {
                Console.WriteLine("DisableHORMAndUnprotectDrive exception: {0}.", e.Message);
                return false;
            }
            finally
            {
                if (hVolume != null)
                    hVolume.Dispose();
            }
        }



        /// <summary>
        /// Enables write-filter protection on the drive through EwfMgrEnable and returns that
        /// call's result; open failures and exceptions also return false.
        /// </summary>
        public static bool ProtectDrive(char drive)
        {
            SafeFileHandle hVolume = null;
            try
            {
                // Open the protected volume for the drive
                hVolume = EwfMgrOpenProtected(GetUWFDrivePath(drive));

                if (hVolume.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", 
                        drive, Marshal.GetLastWin32Error());
                    return false;
                }

                // Only enables protection; it does not check whether the volume was already
                // protected, so the outcome for that case depends entirely on Ewfapi.
                var success = EwfMgrEnable(hVolume);

                if (!success)
                {
                    Console.WriteLine("EwfMgrEnable failed for drive {0}: {1:X}.", 
                        drive, Marshal.GetLastWin32Error());
                }
                return success;
            }
            catch (Exception e)
            {
                Console.WriteLine("ProtectDrive exception: {0}.", e.Message);
                return false;
            }
            finally
            {
                if (hVolume != null)
                    hVolume.Dispose();
            }
        }

        #region Power State
        /// <summary>
        /// Asks for hibernation, because SetSuspendState receives true as its first argument, and
        /// refuses early when the system reports hibernation as unavailable.
        /// </summary>
        public static void Suspend()
        {
            try
            {
                // Without this check the request would go straight to SetSuspendState on a system
                // that cannot hibernate; here it ends with a console message instead.
                if (!IsPwrHibernateAllowed())
                {
                    Console.WriteLine("Suspend not supported.");
                    return;
                }
                // Passing false for the last two arguments leaves forcing and wake-event blocking
                // off; on success the call returns only after the system resumes.
                if (!SetSuspendState(true, false, false))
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
        /// Requests sleep rather than hibernation by passing false first; unlike Suspend there is
        /// no availability check, so any failure is only logged.
        /// </summary>
        public static void Sleep()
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
        /// Starts shutdown.exe and returns at once without waiting for it; a missing executable or
        /// a start failure surfaces as an exception that is caught and logged.
        /// </summary>
        public static void Reboot()
        {
            try
            {
                // says restart the computer (r), force closing of all applications (f), in 0 seconds (t).
                Process.Start("shutdown.exe", "-r -f -t 0");
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while trying to reboot: {0}.", e.Message);
            }
        }

        /// <summary>
        /// Starts shutdown with -p, which turns the machine off at once, and -f, which forces
        /// applications to close; the method does not wait for the process.
        /// </summary>
        public static void PowerOff()
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("shutdown", "-p -f");
                startInfo.CreateNoWindow = true;
                // Setting UseShellExecute to false is required for CreateNoWindow to take effect,
                // so no console window appears for shutdown.
                startInfo.UseShellExecute = false;
                // Like Reboot, this returns right after the process starts; a start failure is
                // reported only through the catch block.
                Process.Start(startInfo);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while trying to power off: {0}.", e.Message);
            }
        }
        #endregion
    }
}
