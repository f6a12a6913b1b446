/*
 * Wraps native Windows calls for the Enhanced Write Filter (Ewfapi.dll), volume device control,
 * power management and shutdown.exe behind static methods that log failures to the console and
 * report success as a bool instead of throwing. The five EWF methods that take a drive letter each
 * build a \\.\X: path, open it with EwfMgrOpenProtected, make a few EWF calls and dispose the
 * handle in a finally block. DeployBuilder and BuildCondition form a pair: the first opens, locks
 * and dismounts a volume and hands back the still-open handle, and the second unlocks that handle
 * and disposes it. The last four methods hibernate, sleep, reboot or power off the machine. The
 * class keeps no state of its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PRIRORA.EmbeddedUtils
{
    /// <summary>
    /// All members are static, so callers use the class directly and share no instance data.
    /// </summary>
    public class ConditionSerializer
    {
        /// <summary>
        /// Passed to CreateFile through the FileAttributes-typed parameter by a cast, so the raw
        /// flag bit reaches the native flagsAndAttributes argument unchanged.
        /// </summary>
        private const uint FileFlagNoBuffering = 0x20000000;

        /// <summary>
        /// The three bools map to the native hibernate, force and wake-event arguments; FreeServer
        /// passes true for hibernate and UnregisterImage passes false to request sleep.
        /// </summary>
        [DllImport("Powrprof.dll", EntryPoint = "SetSuspendState", SetLastError = true)]
        private static extern bool SetSuspendState(bool hibernate, bool forceCritical,
            bool disableWakeEvent);

        /// <summary>
        /// Checked by FreeServer before it asks for hibernation, so an unsupported machine gets a
        /// console message instead of a failed call.
        /// </summary>
        [DllImport("Powrprof.dll", EntryPoint = "IsPwrHibernateAllowed")]
        private static extern bool IsPwrHibernateAllowed();

        /// <summary>
        /// Each enum parameter is marshalled as a 32-bit unsigned value, so its numeric value goes
        /// straight to the native argument in the same position.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern SafeFileHandle CreateFile([MarshalAs(UnmanagedType.LPTStr)] string fileName,
            [MarshalAs(UnmanagedType.U4)] FileAccess access,
            [MarshalAs(UnmanagedType.U4)] FileShare share, IntPtr securityAttributes,
            [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition, [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes,
            IntPtr templateFile);

        /// <summary>
        /// Every call site here passes zero-length, null in and out buffers and no overlapped
        /// structure, so the call is synchronous and only the returned bool and the last Win32
        /// error matter.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "DeviceIoControl", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device,
            IoControlCode ioControlCode, IntPtr inBuffer, uint inBufferSize,
            IntPtr outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped);

        /// <summary>
        /// The HORM functions all take a handle from EwfMgrOpenProtected; SaveStream and
        /// RemoveCondition query the state first and only then activate or deactivate.
        /// </summary>
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrActivateHORM", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrActivateHorm(SafeFileHandle device);

        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrDeactivateHORM", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrDeactivateHorm(SafeFileHandle device);

        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrIsHORMActivated", CharSet = CharSet.Auto)]
        private static extern bool EwfMgrIsHormActivated(SafeFileHandle device);

        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrEnable", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrEnable(SafeFileHandle device);

        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrCommit", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrCommit(SafeFileHandle device);

        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrDisable", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrDisable(SafeFileHandle device);

        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrCommitAndDisableLive", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrCommitAndDisableLive(SafeFileHandle device);

        /// <summary>
        /// The volume name is marshalled as a UTF-16 string, and the result is wrapped in a
        /// SafeFileHandle so disposing it releases the native handle.
        /// </summary>
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrOpenProtected", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle EwfMgrOpenProtected(string volumeName);

        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrClose", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrClose(SafeFileHandle device);

        /// <summary>
        /// Returns a pointer to a native buffer that the caller must release with LocalFree, or
        /// IntPtr.Zero on failure.
        /// </summary>
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrGetProtectedVolumeConfig", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr EwfMgrGetProtectedVolumeConfig(SafeFileHandle device);

        /// <summary>
        /// Used only to release the buffer returned by EwfMgrGetProtectedVolumeConfig.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr memory);

        /// <summary>
        /// Returns true only when the config query succeeds and its state field is zero; a failed
        /// query is logged with the Win32 error in hex and counts as not protected.
        /// </summary>
        private static bool IsVolumeProtected(SafeFileHandle device)
        {
            var config = EwfMgrGetProtectedVolumeConfig(device);
            if (config == IntPtr.Zero)
            {
                Console.WriteLine("Error calling EwfMgrGetProtectedVolumeConfig: {0:X}.",
                    Marshal.GetLastWin32Error());
                return false;
            }

            // Reads the 32-bit value at byte offset 4 of the config block. This has to happen
            // before LocalFree below, because the memory is gone once it is freed.
            var state = Marshal.ReadInt32(config, 4);
            LocalFree(config);
            return state == 0;
        }

        /// <summary>
        /// Builds a device path from the letter, for example 'C' gives \\.\C:; the letter is not
        /// validated, so any char is passed through.
        /// </summary>
        private static string GetVolumePath(char driveLetter)
        {
            return @"\\.\" + driveLetter + ':';
        }

        /// <summary>
        /// Opens the volume through EWF and returns IsVolumeProtected's answer; an invalid handle
        /// or any exception gives false, so false can mean either not protected or failed to check.
        /// </summary>
        public static bool CheckWindow(char driveLetter)
        {
            // Declared outside the try so the finally block can dispose it; it stays null if
            // EwfMgrOpenProtected throws, hence the null-conditional dispose.
            SafeFileHandle handle = null;
            try
            {
                handle = EwfMgrOpenProtected(GetVolumePath(driveLetter));
                if (handle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                    return false;
                }

                return IsVolumeProtected(handle);
            }
            catch (Exception ex)
            {
                Console.WriteLine("IsDriveProtected exception: {0}.", ex.Message);
                return false;
            }
            finally
            {
                handle?.Dispose();
            }
        }

        /// <summary>
        /// The numbers match the device-type field held in bits 16 and up of a control code; for
        /// example FileSystem is 9, the top part of every Fsctl value below.
        /// </summary>
        [Flags]
        private enum DeviceType : uint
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
            InportPort = 0x0000000a,
            Keyboard = 0x0000000b,
            Mailslot = 0x0000000c,
            MidiIn = 0x0000000d,
            MidiOut = 0x0000000e,
            Mouse = 0x0000000f,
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
            Vmbus = 0x0000003e,
            CryptProvider = 0x0000003F,
            Wpd = 0x00000040,
            Bluetooth = 0x00000041,
            MtComposite = 0x00000042,
            MtTransport = 0x00000043,
            Biometric = 0x00000044,
            Pmi = 0x00000045,
        }

        /// <summary>
        /// Each value follows the Windows control-code layout, device type shifted left 16, access
        /// shifted left 14, function shifted left 2, then the transfer method. For example
        /// FsctlLockVolume 0x00090018 is (9 &lt;&lt; 16) | (6 &lt;&lt; 2) | 0.
        /// </summary>
        [Flags]
        private enum IoControlCode : uint
        {
            /// <summary>
            /// The base entries hold only the device-type number, such as 45, 0x2D, which is the
            /// 0x002d prefix of the storage codes that follow.
            /// </summary>
            StorageBase = 45,
            StorageCheckVerify = 0x002d4800,
            StorageCheckVerify2 = 0x002d0800,
            StorageMediaRemoval = 0x002d4804,
            StorageEjectMedia = 0x002d4808,
            StorageLoadMedia = 0x002d480c,
            StorageLoadMedia2 = 0x002d080c,
            StorageReserve = 0x002d4810,
            StorageRelease = 0x002d4814,
            StorageFindNewDevices = 0x002d4818,
            StorageEjectionControl = 0x002d0940,
            StorageMcnControl = 0x002d0944,
            StorageGetMediaTypes = 0x002d0c00,
            StorageGetMediaTypesEx = 0x002d0c04,
            StorageResetBus = 0x002d5000,
            StorageResetDevice = 0x002d5004,
            StorageGetDeviceNumber = 0x002d1080,
            StoragePredictFailure = 0x002d1100,
            StorageObsoleteResetBus = 0x002dd000,
            StorageObsoleteResetDevice = 0x002dd004,
            DiskBase = 7,
            DiskGetDriveGeometry = 0x00070000,
            DiskGetPartitionInfo = 0x00074004,
            DiskSetPartitionInfo = 0x0007c008,
            DiskGetDriveLayout = 0x0007400c,
            DiskSetDriveLayout = 0x0007c010,
            DiskVerify = 0x00070014,
            DiskFormatTracks = 0x0007c018,
            DiskReassignBlocks = 0x0007c01c,
            DiskPerformance = 0x00070020,
            DiskIsWritable = 0x00070024,
            DiskLogging = 0x00070028,
            DiskFormatTracksEx = 0x0007c02c,
            DiskHistogramStructure = 0x00070030,
            DiskHistogramData = 0x00070034,
            DiskHistogramReset = 0x00070038,
            DiskRequestStructure = 0x0007003C,
            DiskRequestData = 0x00070040,
            DiskControllerNumber = 0x00070044,
            SmartGetVersion = 0x00074080,
            SmartSendDriveCommand = 0x0007c084,
            SmartRcvDriveData = 0x0007c088,
            DiskUpdateDriveSize = 0x0007c0c8,
            DiskGrowPartition = 0x0007c0d0,
            DiskGetCacheInformation = 0x000740d4,
            DiskSetCacheInformation = 0x0007c0d8,
            DiskDeleteDriveLayout = 0x0007c100,
            DiskFormatDrive = 0x0007c3cc,
            DiskSenseDevice = 0x000703e0,
            DiskCheckVerify = 0x00074800,
            DiskMediaRemoval = 0x00074804,
            DiskEjectMedia = 0x00074808,
            DiskLoadMedia = 0x0007480c,
            DiskReserve = 0x00074810,
            DiskRelease = 0x00074814,
            DiskFindNewDevices = 0x00074818,
            DiskGetMediaTypes = 0x00070c00,
            ChangerBase = 0x30,
            ChangerGetParameters = 0x00304000,
            ChangerGetStatus = 0x00304004,
            ChangerGetProductData = 0x00304008,
            ChangerSetAccess = 0x0030c010,
            ChangerGetElementStatus = 0x0030c014,
            ChangerInitializeElementStatus = 0x00304018,
            ChangerSetPosition = 0x0030401c,
            ChangerExchangeMedium = 0x00304020,
            ChangerMoveMedium = 0x00304024,

            ChangerReinitializeTransport = 0x00304028,
            ChangerQueryVolumeTags = 0x0030c02c,

            FsctlRequestOplockLevel1 = 0x00090000,
            FsctlRequestOplockLevel2 = 0x00090004,
            FsctlRequestBatchOplock = 0x00090008,
            FsctlOplockBreakAcknowledge = 0x0009000c,
            FsctlOpBatchAckClosePending = 0x00090010,
            FsctlOplockBreakNotify = 0x00090014,
            /// <summary>
            /// FsctlLockVolume and FsctlDismountVolume are sent by DeployBuilder, and
            /// FsctlUnlockVolume is sent by BuildCondition.
            /// </summary>
            FsctlLockVolume = 0x00090018,
            FsctlUnlockVolume = 0x0009001c,
            FsctlDismountVolume = 0x00090020,
            FsctlIsVolumeMounted = 0x00090028,
            FsctlIsPathnameValid = 0x0009002c,
            FsctlMarkVolumeDirty = 0x00090030,
            FsctlQueryRetrievalPointers = 0x0009003B,
            FsctlGetCompression = 0x0009003C,
            FsctlSetCompression = 0x0009c040,
            FsctlMarkAsSystemHive = 0x0009004F,
            FsctlOplockBreakAckNo2 = 0x00090050,
            FsctlInvalidateVolumes = 0x00090054,
            FsctlQueryFatBpb = 0x00090058,
            FsctlRequestFilterOplock = 0x0009005c,
            FsctlFileSystemGetStatistics = 0x00090060,
            FsctlGetNtfsVolumeData = 0x00090064,
            FsctlGetNtfsFileRecord = 0x00090068,
            FsctlGetVolumeBitmap = 0x0009006F,
            FsctlGetRetrievalPointers = 0x00090073,
            FsctlMoveFile = 0x00090074,
            FsctlIsVolumeDirty = 0x00090078,
            FsctlGetHfsInformation = 0x0009007c,
            FsctlAllowExtendedDasdIo = 0x00090083,
            FsctlReadPropertyData = 0x00090087,
            FsctlWritePropertyData = 0x0009008B,
            FsctlFindFilesBySid = 0x0009008F,
            FsctlDumpPropertyData = 0x00090097,
            FsctlSetObjectId = 0x00090098,
            FsctlGetObjectId = 0x0009009c,
            FsctlDeleteObjectId = 0x000900a0,
            FsctlSetReparsePoint = 0x000900a4,
            FsctlGetReparsePoint = 0x000900a8,
            FsctlDeleteReparsePoint = 0x000900ac,
            FsctlEnumUsnData = 0x000900b3,
            FsctlSecurityIdCheck = 0x000940b7,
            FsctlReadUsnJournal = 0x000900bB,
            FsctlSetObjectIdExtended = 0x000900bc,
            FsctlCreateOrGetObjectId = 0x000900c0,
            FsctlSetSparse = 0x000900c4,
            FsctlSetZeroData = 0x000980c8,
            FsctlQueryAllocatedRanges = 0x000940cf,
            FsctlEnableUpgrade = 0x000980d0,
            FsctlSetEncryption = 0x000900d7,
            FsctlEncryptionFsctlIo = 0x000900db,
            FsctlWriteRawEncrypted = 0x000900df,
            FsctlReadRawEncrypted = 0x000900e3,
            FsctlCreateUsnJournal = 0x000900e7,
            FsctlReadFileUsnData = 0x000900eb,
            FsctlWriteUsnCloseRecord = 0x000900ef,
            FsctlExtendVolume = 0x000900f0,
            FsctlQueryUsnJournal = 0x000900f4,
            FsctlDeleteUsnJournal = 0x000900f8,
            FsctlMarkHandle = 0x000900fc,
            FsctlSisCopyFile = 0x00090100,
            FsctlSisLinkFiles = 0x0009c104,
            FsctlHsmMsg = 0x0009c108,
            FsctlNssControl = 0x0009810c,
            FsctlHsmData = 0x0009c113,
            FsctlRecallFile = 0x00090117,
            FsctlNssRControl = 0x00094118,
            VideoQuerySupportedBrightness = 0x00230494,
            VideoQueryDisplayBrightness = 0x00230498,
            VideoSetDisplayBrightness = 0x0023049c,
           }

        /// <summary>
        /// These values match the low two bits of a control code; for example the 0 in 0x00090018
        /// selects Buffered.
        /// </summary>
        [Flags]
        private enum TransferMethod : uint
        {
            Buffered = 0,
            InDirect = 1,
            OutDirect = 2,
            Neither = 3,
        }

        /// <summary>
        /// Unlocks a volume handle, normally the one DeployBuilder returned, and disposes it in
        /// every case past the first check, so the caller must not use the handle again afterwards.
        /// </summary>
        public static bool BuildCondition(SafeFileHandle handle)
        {
            // A null, invalid or closed handle returns false before the try, so such a handle is
            // not disposed here.
            if (handle == null || handle.IsInvalid || handle.IsClosed)
            {
                Console.WriteLine("Invalid handle passed in UnlockDrive.");
                return false;
            }

            try
            {
                var bytesReturned = 0U;
                // No input or output data is needed; the control code alone tells the file system
                // to release the lock taken through this same handle.
                if (!DeviceIoControl(handle, IoControlCode.FsctlUnlockVolume, IntPtr.Zero, 0, IntPtr.Zero, 0,
                    ref bytesReturned, IntPtr.Zero))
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
                // Runs on success, on a failed unlock and on an exception alike, so ownership of
                // the handle always ends in this method.
                handle.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Reports whether HORM is currently activated on the drive's protected volume; open
        /// failures and exceptions both return false, the same as "not activated".
        /// </summary>
        public static bool DisposeMemory(char driveLetter)
        {
            SafeFileHandle safeFileHandle = null;
            try
            {
                safeFileHandle = EwfMgrOpenProtected(GetVolumePath(driveLetter));
                if (safeFileHandle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                    return false;
                }

                // The result is returned directly; the finally block still disposes the handle
                // after this value is computed.
                return EwfMgrIsHormActivated(safeFileHandle);
            }
            catch (Exception ex)
            {
                Console.WriteLine("EnsureHORMActivated exception: {0}.", ex.Message);
                return false;
            }
            finally
            {
                safeFileHandle?.Dispose();
            }
        }

        /// <summary>
        /// Makes sure HORM is activated on the drive, returning true when it already was, so
        /// calling it twice in a row is harmless.
        /// </summary>
        public static bool SaveStream(char driveLetter)
        {
            SafeFileHandle safeFileHandle = null;
            try
            {
                safeFileHandle = EwfMgrOpenProtected(GetVolumePath(driveLetter));
                if (safeFileHandle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                    return false;
                }

                // This check makes the method return true without calling EwfMgrActivateHorm when
                // HORM is already on.
                if (EwfMgrIsHormActivated(safeFileHandle))
                    return true;
                // On failure the Win32 error is logged in hex and the false result is passed back
                // to the caller.
                var result = EwfMgrActivateHorm(safeFileHandle);
                if (!result)
                {
                    Console.WriteLine("EwfMgrActivateHORM failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                }

                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine("EnsureHORMActivated exception: {0}.", ex.Message);
                return false;
            }
            finally
            {
                safeFileHandle?.Dispose();
            }
        }

        /// <summary>
        /// Turns HORM off if it is on, then commits the overlay and disables protection live; the
        /// return value reflects only the commit step.
        /// </summary>
        public static bool RemoveCondition(char driveLetter)
        {
            SafeFileHandle safeFileHandle = null;
            try
            {
                safeFileHandle = EwfMgrOpenProtected(GetVolumePath(driveLetter));
                if (safeFileHandle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                    return false;
                }

                // Short-circuit evaluation means deactivation is attempted only when HORM is
                // active; if deactivation fails the error is logged and the commit below still
                // runs.
                if (EwfMgrIsHormActivated(safeFileHandle) && !EwfMgrDeactivateHorm(safeFileHandle))
                {
                    Console.WriteLine("EwfMgrDeactivateHORM failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                }

                // Runs whether or not HORM was deactivated, so a true result does not prove that
                // HORM is now off.
                var result = EwfMgrCommitAndDisableLive(safeFileHandle);
                if (!result)
                {
                    Console.WriteLine("EwfMgrCommitAndDisableLive failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                }

                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine("DisableHORMAndUnprotectDrive exception: {0}.", ex.Message);
                return false;
            }
            finally
            {
                safeFileHandle?.Dispose();
            }
        }

        /// <summary>
        /// Asks EWF to enable protection on the drive's volume and returns that call's result,
        /// logging the Win32 error when it fails.
        /// </summary>
        public static bool SelectPartition(char driveLetter)
        {
            SafeFileHandle safeFileHandle = null;
            try
            {
                safeFileHandle = EwfMgrOpenProtected(GetVolumePath(driveLetter));
                if (safeFileHandle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                    return false;
                }

                var result = EwfMgrEnable(safeFileHandle);
                if (!result)
                {
                    Console.WriteLine("EwfMgrEnable failed for drive {0}: {1:X}.", driveLetter,
                        Marshal.GetLastWin32Error());
                }

                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ProtectDrive exception: {0}.", ex.Message);
                return false;
            }
            finally
            {
                safeFileHandle?.Dispose();
            }
        }

        /// <summary>
        /// Opens the raw volume, locks it and dismounts it, returning the open handle on success
        /// and null on any failure. The caller owns the returned handle and is expected to pass it
        /// to BuildCondition, which unlocks and disposes it.
        /// </summary>
        public static SafeFileHandle DeployBuilder(char driveLetter)
        {
            SafeFileHandle safeFileHandle = null;
            try
            {
                // Opened with read/write sharing so that other open handles on the volume do not
                // make the open fail, and with no buffering through FileFlagNoBuffering.
                safeFileHandle = CreateFile(GetVolumePath(driveLetter), FileAccess.Read,
                    FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, (FileAttributes) FileFlagNoBuffering,
                    IntPtr.Zero);
                if (safeFileHandle.IsInvalid)
                {
                    Console.WriteLine("CreateFile failed to open drive {0}: {1:X}", driveLetter,
                        Marshal.GetLastWin32Error());
                    return null;
                }

                var bytesReturned = 0U;
                // The lock must succeed before the dismount is sent; on failure the handle is
                // disposed here so no handle leaks to the caller.
                if (!DeviceIoControl(safeFileHandle, IoControlCode.FsctlLockVolume, IntPtr.Zero, 0,
                    IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
                {
                    Console.WriteLine("Failed to lock drive {0}: {1:X}", driveLetter,
                        Marshal.GetLastWin32Error());
                    safeFileHandle.Dispose();
                    return null;
                }

                // Reuses bytesReturned from the lock call; with zero-size buffers its value is not
                // read afterwards.
                if (!DeviceIoControl(safeFileHandle, IoControlCode.FsctlDismountVolume, IntPtr.Zero, 0, IntPtr.Zero,
                    0, ref bytesReturned, IntPtr.Zero))
                {
                    Console.WriteLine("Failed to unmount drive {0}: {1:X}", driveLetter,
                        Marshal.GetLastWin32Error());
                    safeFileHandle.Dispose();
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error thrown in LockAndUnmountDrive for drive {0}: {1}", driveLetter,
                    ex.Message);
                // Null-conditional because CreateFile itself may have thrown before a handle was
                // assigned.
                safeFileHandle?.Dispose();
                return null;
            }

            // Reached only after both the lock and the dismount succeed; this handle is not
            // disposed on this path.
            return safeFileHandle;
        }

        /// <summary>
        /// Hibernates the machine, doing nothing but logging when hibernation is not allowed;
        /// errors are printed, never thrown.
        /// </summary>
        public static void FreeServer()
        {
            try
            {
                if (!IsPwrHibernateAllowed())
                {
                    Console.WriteLine("Suspend not supported.");
                    return;
                }

                // The first argument true requests hibernation rather than sleep; the call returns
                // only after the machine resumes or the request fails.
                if (!SetSuspendState(true, false, false))
                {
                    Console.WriteLine("Suspend failed.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while trying to suspend: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Requests sleep by passing false for hibernate, without first checking support as
        /// FreeServer does; a failure is only logged.
        /// </summary>
        public static void UnregisterImage()
        {
            try
            {
                if (!SetSuspendState(false, false, false))
                {
                    Console.WriteLine("Sleep failed.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while trying to sleep: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Starts an immediate forced restart: -r reboots, -f closes running applications without
        /// prompting and -t 0 sets no delay.
        /// </summary>
        public static void UncheckDatabase()
        {
            try
            {
                // Process.Start returns once the process is launched, so this method does not wait
                // for shutdown.exe to finish or report its exit code.
                Process.Start("shutdown.exe", "-r -f -t 0");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while trying to reboot: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Powers the machine off at once through shutdown -p, with -f forcing running applications
        /// to close.
        /// </summary>
        public static void ProcessFile()
        {
            try
            {
                // UseShellExecute false with CreateNoWindow true launches shutdown directly with
                // no console window; the name is resolved without the .exe extension here, unlike
                // in UncheckDatabase.
                var startInfo = new ProcessStartInfo("shutdown", "-p -f")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                };
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while trying to power off: {0}.", ex.Message);
            }
        }
    }
}
