/*
 * Wraps native Windows calls so callers can query and change Enhanced Write Filter protection and
 * HORM state on a drive given by its letter, lock and dismount a volume, and hibernate, sleep,
 * reboot or power off the machine. Each method that takes a drive letter first turns it into a
 * device path with GetDevicePath, opens a handle and makes one or two native calls. Failures are
 * logged to the console and reported as false or null rather than thrown; where a native call
 * fails, the Win32 error code is printed in hex. The EWF methods open and dispose their own handle
 * on every call, so no state is shared between calls. Locking is split in two: ProcessOptions
 * returns a locked, dismounted handle, and the caller later passes it to ListReference, which
 * unlocks and disposes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PRIRORA.EmbeddedUtils
{
    // Provides methods to protect drives with the Enhanced Write Filter,
    // to lock, dismount and unlock drives, and to change the power state
    // of the system.
    public class TemplateService
    {
        // File flag used when opening a drive (FILE_FLAG_NO_BUFFERING)
        private const uint FileFlagNoBuffering = 0x20000000;

        // Suspends or hibernates the system
        [DllImport("Powrprof.dll", EntryPoint = "SetSuspendState", SetLastError = true)]
        private static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

        // Determines whether the system supports the hibernate state.
        [DllImport("Powrprof.dll", EntryPoint = "IsPwrHibernateAllowed")]
        private static extern bool IsPwrHibernateAllowed();

        // Opens a drive. For more information about
        // the parameters, see CreateFile Function in MSDN.
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern SafeFileHandle CreateFile(string fileName,
            [MarshalAs(UnmanagedType.U4)] FileAccess fileAccess,
            [MarshalAs(UnmanagedType.U4)] FileShare fileShare,
            nint securityAttributes, [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
            [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes, nint templateFile);

        // Sends a control code directly to a specified device driver, causing
        // the corresponding device to perform the corresponding operation.
        [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool DeviceIoControl(SafeFileHandle device, IoControlCode ioControlCode, nint inBuffer,
            uint inBufferSize, nint outBuffer, uint outBufferSize, ref uint bytesReturned, nint overlapped);

        // Activates HORM on an EWF-protected volume
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrActivateHORM", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool EwfMgrActivateHorm(SafeFileHandle device);

        // Deactivates HORM on an EWF-protected volume
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrDeactivateHORM", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool EwfMgrDeactivateHorm(SafeFileHandle device);

        // Determines whether HORM is activated on an EWF-protected volume
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrIsHORMActivated", CharSet = CharSet.Auto)]
        private static extern bool EwfMgrIsHormActivated(SafeFileHandle device);

        // Enables protection on a volume
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrEnable", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool EwfMgrEnable(SafeFileHandle device);

        // Commits the overlay data to the protected volume
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrCommit", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool EwfMgrCommit(SafeFileHandle device);

        // Disables protection on a volume
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrDisable", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool EwfMgrDisable(SafeFileHandle device);

        // Commits the overlay data to the protected volume and then
        // disables protection on the volume.
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrCommitAndDisableLive", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool EwfMgrCommitAndDisableLive(SafeFileHandle device);

        // Opens a connection to an EWF-protected volume by its device name
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrOpenProtected", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern SafeFileHandle EwfMgrOpenProtected(string volumeName);

        // Closes an EWF volume connection
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrClose", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool EwfMgrClose(SafeFileHandle device);

        // Retrieves configuration information about an EWF-protected volume
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrGetProtectedVolumeConfig", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern nint EwfMgrGetProtectedVolumeConfig(SafeFileHandle device);

        // Frees the specified local memory object and invalidates its handle. From Windows SDK.
        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern nint LocalFree(nint memory);

        // Reads the state of the protected volume from its configuration
        private static bool IsVolumeProtected(SafeFileHandle device)
        {
            // The native call returns a pointer to a configuration block, or a null pointer on
            // failure, in which case the last Win32 error is logged below.
            nint config = EwfMgrGetProtectedVolumeConfig(device);
            if (config == IntPtr.Zero)
            {
                // {0:X} prints the Win32 error code in hexadecimal, so an error of 87 appears as
                // 57 and 5 appears as 5.
                Console.WriteLine("Error calling EwfMgrGetProtectedVolumeConfig: {0:X}.",
                    Marshal.GetLastWin32Error());
                // A failed query is reported as unprotected, so callers cannot tell an error from
                // an unprotected volume by the return value alone.
                return false;
            }

            // Reads the 32-bit value at byte offset 4, the field right after the block's first
            // 32-bit field; that value is the state compared below.
            int state = Marshal.ReadInt32(config, 4);
            // The block is released right after the read and before the comparison; config must
            // not be dereferenced after this line.
            LocalFree(config);

            // A state of 0 counts as protected; any other value, such as 1, returns false.
            return state == 0;
        }

        // Builds the device path of a drive from its drive letter.
        private static string GetDevicePath(char driveLetter)
        {
            // For driveLetter 'E' this returns \\.\E:, a device namespace path to the volume
            // itself rather than to its root folder; the letter is neither validated nor
            // upper-cased.
            return "\\\\.\\" + driveLetter + ":";
        }

        // Determines whether the drive is protected by the write filter
        public static bool ProcessMenuItem(char driveLetter)
        {
            // Starts as null so the finally block can skip disposal when EwfMgrOpenProtected
            // throws before anything is assigned.
            SafeFileHandle device = null;
            try
            {
                device = EwfMgrOpenProtected(GetDevicePath(driveLetter));
                // An invalid handle means the volume could not be opened through the write filter
                // API, and that case is reported as not protected.
                if (device.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                    return false;
                }

                // The finally block still runs after this return, so the handle is disposed once
                // the state has been read.
                return IsVolumeProtected(device);
            }
            catch (Exception e)
            {
                Console.WriteLine("IsDriveProtected exception: {0}.", e.Message);
            }
            finally
            {
                device?.Dispose();
            }

            // Reached only when an exception was caught above.
            return false;
        }

        // Opens, locks and dismounts the drive. Returns the open handle,
        // or null on failure.
        public static SafeFileHandle ProcessOptions(char driveLetter)
        {
            // Declared outside the try so the catch block can dispose a handle that was opened
            // before a later step failed.
            SafeFileHandle device = null;
            try
            {
                // Opens the raw volume for reading while letting other handles keep reading and
                // writing; the no-buffering flag travels through the FileAttributes parameter by
                // casting the raw flag value.
                device = CreateFile(GetDevicePath(driveLetter), FileAccess.Read,
                    FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, (FileAttributes)FileFlagNoBuffering,
                    IntPtr.Zero);

                if (device.IsInvalid)
                {
                    Console.WriteLine("CreateFile failed to open drive {0}: {1:X}", driveLetter, Marshal.GetLastWin32Error());
                    return null;
                }

                // Neither control call uses input or output buffers, so this count only satisfies
                // the signature and is reused by the second call.
                uint bytesReturned = 0;

                // Lock the drive
                if (!DeviceIoControl(device, IoControlCode.FsctlLockVolume, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned,
                        IntPtr.Zero))
                {
                    Console.WriteLine("Failed to lock drive {0}: {1:X}", driveLetter, Marshal.GetLastWin32Error());
                    // Every failure path disposes the handle itself, because there is no finally
                    // block: on success the handle must stay open for the caller.
                    device.Dispose();
                    return null;
                }

                // Unmount the drive
                if (!DeviceIoControl(device, IoControlCode.FsctlDismountVolume, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned,
                        IntPtr.Zero))
                {
                    // The dismount runs only after the lock succeeded; if it fails, the locked
                    // handle is disposed here and the caller gets null as for any other failure.
                    Console.WriteLine("Failed to unmount drive {0}: {1:X}", driveLetter, Marshal.GetLastWin32Error());
                    device.Dispose();
                    return null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error thrown in LockAndUnmountDrive for drive {0}: {1}", driveLetter, e.Message);
                // A handle may already be open, or even locked, when a later step throws, so it is
                // disposed here before null is returned.
                device?.Dispose();
                return null;
            }

            // On success ownership of the open, locked handle passes to the caller; ListReference
            // is the method here that unlocks and disposes it.
            return device;
        }

        // Unlocks the drive and closes its handle
        public static bool ListReference(SafeFileHandle device)
        {
            // Null, invalid and already closed handles are rejected before the try, so such a call
            // returns false without any unlock attempt or disposal.
            if (device == null || device.IsInvalid || device.IsClosed)
            {
                Console.WriteLine("Invalid handle passed in UnlockDrive.");
                return false;
            }
            try
            {
                // The unlock takes no buffers either; this count exists only because the signature
                // requires it.
                uint bytesReturned = 0;

                // Unlock the drive
                if (!DeviceIoControl(device, IoControlCode.FsctlUnlockVolume, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
                {
                    // A failed unlock still returns through the finally block, which disposes the
                    // handle, so the caller cannot retry the unlock with it.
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
                // Runs on every path past the validation, including success, failure and
                // exception, so the handle is closed once this method has accepted it.
                device.Dispose();
            }
           
            return true;
        }

        // Determines whether HORM is activated on the drive
        public static bool EnableIcon(char driveLetter)
        {
            SafeFileHandle device = null;
            try
            {
                // Uses the write filter's own open call rather than CreateFile, like the other EWF
                // methods here.
                device = EwfMgrOpenProtected(GetDevicePath(driveLetter));
                if (device.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                    return false;
                }

                // Returns the native answer directly and the finally block disposes the handle
                // afterwards; a failed open or an exception also yields false, so false does not
                // prove HORM is off.
                return EwfMgrIsHormActivated(device);
            }
            catch (Exception e)
            {
                Console.WriteLine("EnsureHORMActivated exception: {0}.", e.Message);
            }
            finally
            {
                device?.Dispose();
            }

            return false;
        }

        // Activates HORM on the drive if it isn't activated yet
        public static bool CopySolution(char driveLetter)
        {
            SafeFileHandle device = null;
            try
            {
                device = EwfMgrOpenProtected(GetDevicePath(driveLetter));
                if (device.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                    return false;
                }

                // When HORM is already active the method returns true without calling the
                // activation API, so a second call makes no further native change.
                if (EwfMgrIsHormActivated(device))
                {
                    return true;
                }
                else
                {
                    bool activated;
                    // The assignment inside the condition keeps the native result for the return
                    // value while its negation decides whether to log the error.
                    if (!(activated = EwfMgrActivateHorm(device)))
                    {
                        Console.WriteLine("EwfMgrActivateHORM failed for drive {0}: {1:X}.", driveLetter,
                            Marshal.GetLastWin32Error());
                    }

                    return activated;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("EnsureHORMActivated exception: {0}.", e.Message);
            }
            finally
            {
                device?.Dispose();
            }

            // Reached only when an exception was caught above.
            return false;
        }

        // Deactivates HORM if it is activated, then commits the overlay and
        // disables protection on the drive
        public static bool OrderActivator(char driveLetter)
        {
            SafeFileHandle device = null;
            try
            {
                device = EwfMgrOpenProtected(GetDevicePath(driveLetter));
                if (device.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                    return false;
                }

                // Short-circuit evaluation means deactivation is attempted only when HORM is
                // active; a deactivation failure is only logged and does not stop the commit
                // below.
                if (EwfMgrIsHormActivated(device) && !EwfMgrDeactivateHorm(device))
                {
                    Console.WriteLine("EwfMgrDeactivateHORM failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                }

                bool disabled;
                // Commits the overlay and disables protection in one call; the method's result
                // comes from this call alone, so it can return true even when deactivating HORM
                // failed above.
                if (!(disabled = EwfMgrCommitAndDisableLive(device)))
                {
                    Console.WriteLine("EwfMgrCommitAndDisableLive failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                }

                return disabled;
            }
            catch (Exception e)
            {
                Console.WriteLine("DisableHORMAndUnprotectDrive exception: {0}.", e.Message);
            }
            finally
            {
                device?.Dispose();
            }

            return false;
        }

        // Enables protection on the drive
        public static bool ViewSolution(char driveLetter)
        {
            SafeFileHandle device = null;
            try
            {
                device = EwfMgrOpenProtected(GetDevicePath(driveLetter));
                if (device.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                    return false;
                }

                bool enabled;
                // Only the enable call's result is returned; the handle is disposed in finally
                // whether the call succeeds or not.
                if (!(enabled = EwfMgrEnable(device)))
                {
                    Console.WriteLine("EwfMgrEnable failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                }

                return enabled;
            }
            catch (Exception e)
            {
                Console.WriteLine("ProtectDrive exception: {0}.", e.Message);
            }
            finally
            {
                device?.Dispose();
            }

            return false;
        }

        // Hibernates the system if hibernation is allowed
        public static void ConnectOutline()
        {
            try
            {
                // Hibernation is requested only when the power API reports it allowed; otherwise
                // nothing is changed and a message is printed.
                if (!IsPwrHibernateAllowed())
                {
                    Console.WriteLine("Suspend not supported.");
                }
                else if (!SetSuspendState(true, false, false))
                {
                    // The first argument true selects hibernation, and forceCritical and
                    // disableWakeEvent are both false, so wake events stay enabled; a false return
                    // means the request did not succeed.
                    Console.WriteLine("Suspend failed.");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while trying to suspend: {0}.", e.Message);
            }
        }

        // Puts the system to sleep
        public static void UnregisterReference()
        {
            try
            {
                // Passing false as the first argument requests sleep rather than hibernation;
                // unlike ConnectOutline, no capability check is made first.
                if(!SetSuspendState(false, false, false))
                {
                    Console.WriteLine("Sleep failed.");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while trying to sleep: {0}.", e.Message);
            }
        }

         // Reboot the system
        public static void UncheckActivity()
        {
            try
            {
                // Starts shutdown.exe with -r to restart, -f to force running programs closed and
                // -t 0 for no delay; the method returns once the process starts, without waiting
                // for it.
                Process.Start("shutdown.exe", "-r -f -t 0");
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while trying to reboot: {0}.", e.Message);
            }
        }

        // Shut down the system
        public static void TestServer()
        {
            try
            {
                // -p turns the machine off at once and -f forces applications closed; as with the
                // reboot, only a failure to start the process is caught and logged.
                Process.Start("shutdown.exe", "-p -f");
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while trying to power off: {0}.", e.Message);
            }
        }

        /// <summary>
        /// Values count up by implicit numbering from Buffered = 0 through InDirect = 1 and
        /// OutDirect = 2 to Neither = 3.
        /// </summary>
        [Flags]
        private enum Method : uint
        {
            Buffered = 0,
            InDirect,
            OutDirect,
            Neither
        };

        /// <summary>
        /// Control codes passed as the raw control code argument of DeviceIoControl; ProcessOptions
        /// and ListReference use FsctlLockVolume, FsctlDismountVolume and FsctlUnlockVolume. Each
        /// base member equals the FileDevice value of its group: StorageBase 0x2D is MassStorage
        /// 45, DiskBase 7 is Disk and ChangerBase 0x30 is Changer 48.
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
            DiskBase = 7,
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
            SmartGetVersion = 0x74080,
            SmartSendDriveCommand = 0x7C084,
            SmartRcvDriveData = 0x7C088,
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
            ChangerReinitializeTransport = 0x304028,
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
            FsctlNssRControl = 0x94118,
            VideoQuerySupportedBrightness = 0x230494,
            VideoQueryDisplayBrightness = 0x230498,
            VideoSetDisplayBrightness = 0x23049C
        };

        /// <summary>
        /// Device type numbers count up from Beep = 1 by implicit numbering, so Disk is 7 and
        /// Infiniband is 59; Vmbus is pinned at 62, which skips 60 and 61, and the members after it
        /// continue from CryptProvider = 63 up to Pmi = 69.
        /// </summary>
        [Flags]
        private enum FileDevice : uint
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
            InPortPort,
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
            TermSrv,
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
            Pmi
        }
    }
}
