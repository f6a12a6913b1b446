/*
 * Wraps native Windows calls for an embedded device: querying and changing write-filter protection
 * and HORM state through Ewfapi.dll, locking and dismounting volumes through DeviceIoControl, and
 * starting sleep, hibernate, reboot or power-off. Each public write-filter method builds a volume
 * path from a drive letter, opens its own handle with EwfMgrOpenProtected, makes one or two calls
 * on it and disposes it in a finally block. Failures are written to the console and returned as
 * false or null rather than thrown. Volume locking works in two steps: LockAndUnmountDrive returns
 * an open handle that keeps the lock, and UnlockDrive later releases the lock and closes that
 * handle.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Diagnostics;
namespace PRIRORA.EmbeddedUtils {
    public class EmbeddedSystem {
        /// <summary>
        /// Passed to CreateFile as the flags argument by casting it to FileAttributes, because the
        /// FileAttributes enum has no member for this flag.
        /// </summary>
        private const uint FileFlagNoBuffering = 0x20000000u;

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error return this call's error code; the power
        /// methods below only log success or failure and never read that code.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Powrprof.dll", SetLastError = true)]
        private static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

        [DllImport("Powrprof.dll")]
        private static extern bool IsPwrHibernateAllowed();

        /// <summary>
        /// The enum parameters are marshalled as 32-bit unsigned values, so the FileAccess,
        /// FileShare, FileMode and cast FileAttributes values reach the native call as plain DWORD
        /// bit fields.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(
            string fileName,
            [MarshalAs(UnmanagedType.U4)] FileAccess fileAccess,
            [MarshalAs(UnmanagedType.U4)] FileShare fileShare,
            IntPtr securityAttributes,
            [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
            [MarshalAs(UnmanagedType.U4)] FileAttributes flags,
            IntPtr template);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, IoControlCode ioControlCode, IntPtr inBuffer, uint inBufferSize, IntPtr outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrActivateHORM(SafeFileHandle device);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrDeactivateHORM(SafeFileHandle device);

        /// <summary>
        /// No SetLastError here, so Marshal.GetLastWin32Error says nothing about this call; the
        /// methods below never read the error code after it.
        /// </summary>
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrIsHORMActivated", CharSet = CharSet.Auto)]
        private static extern bool EwfMgrIsHORMActivated(SafeFileHandle device);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrEnable(SafeFileHandle device);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrCommit(SafeFileHandle device);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrDisable(SafeFileHandle device);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrCommitAndDisableLive(SafeFileHandle device);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle EwfMgrOpenProtected(string volumeName);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrClose(SafeFileHandle device);

        /// <summary>
        /// The returned block is allocated natively and must be released with LocalFree, as
        /// IsVolumeProtected does.
        /// </summary>
        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr EwfMgrGetProtectedVolumeConfig(SafeFileHandle device);

        [DllImport("Kernel32", SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr memory);

        /// <summary>
        /// Every member is static, so an instance carries no state and is never needed to call
        /// them.
        /// </summary>
        public EmbeddedSystem() {
        }

        /// <summary>
        /// Returns false both when the configuration can't be read and when the state value is
        /// non-zero, so callers can't tell an error from an unprotected volume.
        /// </summary>
        private static bool IsVolumeProtected(SafeFileHandle device) {
            IntPtr config = EwfMgrGetProtectedVolumeConfig(device);
            if (config == IntPtr.Zero) {
                Console.WriteLine("Error calling EwfMgrGetProtectedVolumeConfig: {0:X}.", Marshal.GetLastWin32Error());
                return false;
            }
            // Reads the 32-bit value at byte offset 4 of the native configuration block, and a
            // zero counts as protected. The read has to come before LocalFree, because the pointer
            // is invalid once freed.
            int state = Marshal.ReadInt32(config, 4);
            LocalFree(config);
            return state == 0;
        }

        /// <summary>
        /// Builds the device path for a drive letter, for example 'C' gives \\.\C:. The letter
        /// isn't checked, so a bad letter only shows up as a failed open later.
        /// </summary>
        private static string GetVolumePath(char drive) {
            return "\\\\.\\" + drive + ":";
        }

        /// <summary>
        /// Gives false on an open failure, on any exception and on an unprotected volume alike, so
        /// a true result is the only certain answer.
        /// </summary>
        public static bool IsDriveProtected(char drive) {
            SafeFileHandle handle = null;
            try {
                handle = EwfMgrOpenProtected(GetVolumePath(drive));
                if (handle.IsInvalid) {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                    return false;
                }
                // The handle is still disposed by the finally block after this return value has
                // been computed.
                return IsVolumeProtected(handle);
            } catch (Exception ex) {
                Console.WriteLine("IsDriveProtected exception: {0}.", ex.Message);
            } finally {
                if (handle != null) {
                    handle.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// On success the caller owns the returned handle. The volume stays locked while that
        /// handle is open, so the handle should be passed to UnlockDrive or disposed. Every failure
        /// path disposes the handle itself and returns null.
        /// </summary>
        public static SafeFileHandle LockAndUnmountDrive(char drive) {
            SafeFileHandle handle = null;
            try {
                // Read access with ReadWrite sharing lets the open succeed while other handles
                // exist. The lock request that follows still fails if other open handles are on
                // the volume.
                handle = CreateFile(GetVolumePath(drive), FileAccess.Read, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, (FileAttributes)FileFlagNoBuffering, IntPtr.Zero);
                if (handle.IsInvalid) {
                    Console.WriteLine("CreateFile failed to open drive {0}: {1:X}", drive, Marshal.GetLastWin32Error());
                    return null;
                }
                // Neither control request uses an output buffer, so this count is only there to
                // satisfy the signature and is shared by both calls.
                uint bytesReturned = 0u;
                // Locking has to come first, because the dismount request is made on a volume this
                // handle already holds locked. If locking fails, no dismount is tried.
                if (!DeviceIoControl(handle, IoControlCode.FsctlLockVolume, IntPtr.Zero, 0u, IntPtr.Zero, 0u, ref bytesReturned, IntPtr.Zero)) {
                    Console.WriteLine("Failed to lock drive {0}: {1:X}", drive, Marshal.GetLastWin32Error());
                    handle.Dispose();
                    return null;
                }
                // If the dismount fails, the handle is disposed here, and that also drops the lock
                // taken just before.
                if (!DeviceIoControl(handle, IoControlCode.FsctlDismountVolume, IntPtr.Zero, 0u, IntPtr.Zero, 0u, ref bytesReturned, IntPtr.Zero)) {
                    Console.WriteLine("Failed to unmount drive {0}: {1:X}", drive, Marshal.GetLastWin32Error());
                    handle.Dispose();
                    return null;
                }
            } catch (Exception ex) {
                Console.WriteLine("Error thrown in LockAndUnmountDrive for drive {0}: {1}", drive, ex.Message);
                if (handle != null) {
                    handle.Dispose();
                }
                return null;
            }
            // Reached only when the open, the lock and the dismount all succeeded.
            return handle;
        }

        /// <summary>
        /// Takes ownership of the handle: the finally block disposes it whether the unlock
        /// succeeds, fails or throws, so the caller must not use it afterwards. An unusable handle
        /// is rejected up front without being disposed.
        /// </summary>
        public static bool UnlockDrive(SafeFileHandle handle) {
            if (handle == null || handle.IsInvalid || handle.IsClosed) {
                Console.WriteLine("Invalid handle passed in UnlockDrive.");
                return false;
            }
            try {
                uint bytesReturned = 0u;
                if (!DeviceIoControl(handle, IoControlCode.FsctlUnlockVolume, IntPtr.Zero, 0u, IntPtr.Zero, 0u, ref bytesReturned, IntPtr.Zero)) {
                    Console.WriteLine("Failed to unlock drive: {0:X}", Marshal.GetLastWin32Error());
                    return false;
                }
            } catch (Exception ex) {
                Console.WriteLine("Error thrown in UnlockDrive {0}.", ex.Message);
                return false;
            } finally {
                handle.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Returns false both for a failed open or exception and for an inactive HORM, so false
        /// alone doesn't mean the state is known.
        /// </summary>
        public static bool IsHORMActivated(char drive) {
            SafeFileHandle handle = null;
            try {
                handle = EwfMgrOpenProtected(GetVolumePath(drive));
                if (handle.IsInvalid) {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                    return false;
                }
                return EwfMgrIsHORMActivated(handle);
            } catch (Exception ex) {
                Console.WriteLine("EnsureHORMActivated exception: {0}.", ex.Message);
                return false;
            } finally {
                if (handle != null) {
                    handle.Dispose();
                }
            }
        }

        /// <summary>
        /// If HORM is already active, returns true without calling EwfMgrActivateHORM, so repeated
        /// calls are harmless. Otherwise the result is that of the activation call.
        /// </summary>
        public static bool EnsureHORMActivated(char drive) {
            SafeFileHandle handle = null;
            try {
                handle = EwfMgrOpenProtected(GetVolumePath(drive));
                if (handle.IsInvalid) {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                    return false;
                }
                if (EwfMgrIsHORMActivated(handle)) {
                    return true;
                }
                bool result = EwfMgrActivateHORM(handle);
                if (!result) {
                    Console.WriteLine("EwfMgrActivateHORM failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                }
                return result;
            } catch (Exception ex) {
                Console.WriteLine("EnsureHORMActivated exception: {0}.", ex.Message);
                return false;
            } finally {
                if (handle != null) {
                    handle.Dispose();
                }
            }
        }

        /// <summary>
        /// Deactivates HORM first if it is active, then commits and disables protection in one
        /// call. The return value reflects only the commit-and-disable step.
        /// </summary>
        public static bool DisableHORMAndUnprotectDrive(char drive) {
            SafeFileHandle handle = null;
            try {
                handle = EwfMgrOpenProtected(GetVolumePath(drive));
                if (handle.IsInvalid) {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                    return false;
                }
                // Short-circuit evaluation means deactivation is tried only when HORM is active. A
                // failed deactivation is only logged and does not stop the commit below.
                if (EwfMgrIsHORMActivated(handle) && !EwfMgrDeactivateHORM(handle)) {
                    Console.WriteLine("EwfMgrDeactivateHORM failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                }
                bool result = EwfMgrCommitAndDisableLive(handle);
                if (!result) {
                    Console.WriteLine("EwfMgrCommitAndDisableLive failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                }
                return result;
            } catch (Exception ex) {
                Console.WriteLine("DisableHORMAndUnprotectDrive exception: {0}.", ex.Message);
                return false;
            } finally {
                if (handle != null) {
                    handle.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes the EwfMgrEnable result straight back. The handle is closed in the finally block
        /// whether enabling succeeds or not.
        /// </summary>
        public static bool ProtectDrive(char drive) {
            SafeFileHandle handle = null;
            try {
                handle = EwfMgrOpenProtected(GetVolumePath(drive));
                if (handle.IsInvalid) {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                    return false;
                }
                bool result = EwfMgrEnable(handle);
                if (!result) {
                    Console.WriteLine("EwfMgrEnable failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                }
                return result;
            } catch (Exception ex) {
                Console.WriteLine("ProtectDrive exception: {0}.", ex.Message);
                return false;
            } finally {
                if (handle != null) {
                    handle.Dispose();
                }
            }
        }

        /// <summary>
        /// Hibernates (hibernate = true) only after IsPwrHibernateAllowed reports support. With
        /// forceCritical and disableWakeEvent both false, wake events stay enabled. An unsupported
        /// system and a failed call are both only logged, so the caller learns nothing from the
        /// return.
        /// </summary>
        public static void Suspend() {
            try {
                if (!IsPwrHibernateAllowed()) {
                    Console.WriteLine("Suspend not supported.");
                } else if (!SetSuspendState(true, false, false)) {
                    Console.WriteLine("Suspend failed.");
                }
            } catch (Exception ex) {
                Console.WriteLine("Error while trying to suspend: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Same call as Suspend but with hibernate = false. No capability check is made first, so
        /// an unsupported sleep state shows up only as the logged failure.
        /// </summary>
        public static void Sleep() {
            try {
                if (!SetSuspendState(false, false, false)) {
                    Console.WriteLine("Sleep failed.");
                }
            } catch (Exception ex) {
                Console.WriteLine("Error while trying to sleep: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Runs shutdown.exe with restart, forced closing of applications and a zero delay.
        /// Process.Start returns once the program is launched, so only a failure to launch it is
        /// caught here, not a failure inside shutdown.exe.
        /// </summary>
        public static void Reboot() {
            try {
                Process.Start("shutdown.exe", "-r -f -t 0");
            } catch (Exception ex) {
                Console.WriteLine("Error while trying to reboot: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Uses shutdown.exe -p -f to turn the machine off at once, forcing applications closed. As
        /// with Reboot, only a failure to start the process is caught.
        /// </summary>
        public static void PowerOff() {
            try {
                Process.Start("shutdown.exe", "-p -f");
            } catch (Exception ex) {
                Console.WriteLine("Error while trying to power off: {0}.", ex.Message);
            }
        }

        [Flags]
        private enum IoControlCode : uint {
            StorageBase = 45u,
            StorageCheckVerify = 2967552u,
            StorageCheckVerify2 = 2951168u,
            StorageMediaRemoval = 2967556u,
            StorageEjectMedia = 2967560u,
            StorageLoadMedia = 2967564u,
            StorageLoadMedia2 = 2951180u,
            StorageReserve = 2967568u,
            StorageRelease = 2967572u,
            StorageFindNewDevices = 2967576u,
            StorageEjectionControl = 2951488u,
            StorageMcnControl = 2951492u,
            StorageGetMediaTypes = 2952192u,
            StorageGetMediaTypesEx = 2952196u,
            StorageResetBus = 2969600u,
            StorageResetDevice = 2969604u,
            StorageGetDeviceNumber = 2953344u,
            StoragePredictFailure = 2953472u,
            StorageObsoleteResetBus = 3002368u,
            StorageObsoleteResetDevice = 3002372u,
            DiskBase = 7u,
            DiskGetDriveGeometry = 458752u,
            DiskGetPartitionInfo = 475140u,
            DiskSetPartitionInfo = 507912u,
            DiskGetDriveLayout = 475148u,
            DiskSetDriveLayout = 507920u,
            DiskVerify = 458772u,
            DiskFormatTracks = 507928u,
            DiskReassignBlocks = 507932u,
            DiskPerformance = 458784u,
            DiskIsWritable = 458788u,
            DiskLogging = 458792u,
            DiskFormatTracksEx = 507948u,
            DiskHistogramStructure = 458800u,
            DiskHistogramData = 458804u,
            DiskHistogramReset = 458808u,
            DiskRequestStructure = 458812u,
            DiskRequestData = 458816u,
            DiskControllerNumber = 458820u,
            DiskSmartGetVersion = 475264u,
            DiskSmartSendDriveCommand = 508036u,
            DiskSmartRcvDriveData = 508040u,
            DiskUpdateDriveSize = 508104u,
            DiskGrowPartition = 508112u,
            DiskGetCacheInformation = 475348u,
            DiskSetCacheInformation = 508120u,
            DiskDeleteDriveLayout = 508160u,
            DiskFormatDrive = 508876u,
            DiskSenseDevice = 459744u,
            DiskCheckVerify = 477184u,
            DiskMediaRemoval = 477188u,
            DiskEjectMedia = 477192u,
            DiskLoadMedia = 477196u,
            DiskReserve = 477200u,
            DiskRelease = 477204u,
            DiskFindNewDevices = 477208u,
            DiskGetMediaTypes = 461824u,
            ChangerBase = 48u,
            ChangerGetParameters = 3162112u,
            ChangerGetStatus = 3162116u,
            ChangerGetProductData = 3162120u,
            ChangerSetAccess = 3194896u,
            ChangerGetElementStatus = 3194900u,
            ChangerInitializeElementStatus = 3162136u,
            ChangerSetPosition = 3162140u,
            ChangerExchangeMedium = 3162144u,
            ChangerMoveMedium = 3162148u,
            ChangerReinitializeTarget = 3162152u,
            ChangerQueryVolumeTags = 3194924u,
            FsctlRequestOplockLevel1 = 589824u,
            FsctlRequestOplockLevel2 = 589828u,
            FsctlRequestBatchOplock = 589832u,
            FsctlOplockBreakAcknowledge = 589836u,
            FsctlOpBatchAckClosePending = 589840u,
            FsctlOplockBreakNotify = 589844u,
            /// <summary>
            /// LockAndUnmountDrive sends this code and then FsctlDismountVolume on the same handle,
            /// and UnlockDrive sends FsctlUnlockVolume to release the lock.
            /// </summary>
            FsctlLockVolume = 589848u,
            FsctlUnlockVolume = 589852u,
            FsctlDismountVolume = 589856u,
            FsctlIsVolumeMounted = 589864u,
            FsctlIsPathnameValid = 589868u,
            FsctlMarkVolumeDirty = 589872u,
            FsctlQueryRetrievalPointers = 589883u,
            FsctlGetCompression = 589884u,
            FsctlSetCompression = 639040u,
            FsctlMarkAsSystemHive = 589903u,
            FsctlOplockBreakAckNo2 = 589904u,
            FsctlInvalidateVolumes = 589908u,
            FsctlQueryFatBpb = 589912u,
            FsctlRequestFilterOplock = 589916u,
            FsctlFileSystemGetStatistics = 589920u,
            FsctlGetNtfsVolumeData = 589924u,
            FsctlGetNtfsFileRecord = 589928u,
            FsctlGetVolumeBitmap = 589935u,
            FsctlGetRetrievalPointers = 589939u,
            FsctlMoveFile = 589940u,
            FsctlIsVolumeDirty = 589944u,
            FsctlGetHfsInformation = 589948u,
            FsctlAllowExtendedDasdIo = 589955u,
            FsctlReadPropertyData = 589959u,
            FsctlWritePropertyData = 589963u,
            FsctlFindFilesBySid = 589967u,
            FsctlDumpPropertyData = 589975u,
            FsctlSetObjectId = 589976u,
            FsctlGetObjectId = 589980u,
            FsctlDeleteObjectId = 589984u,
            FsctlSetReparsePoint = 589988u,
            FsctlGetReparsePoint = 589992u,
            FsctlDeleteReparsePoint = 589996u,
            FsctlEnumUsnData = 590003u,
            FsctlSecurityIdCheck = 606391u,
            FsctlReadUsnJournal = 590011u,
            FsctlSetObjectIdExtended = 590012u,
            FsctlCreateOrGetObjectId = 590016u,
            FsctlSetSparse = 590020u,
            FsctlSetZeroData = 622792u,
            FsctlQueryAllocatedRanges = 606415u,
            FsctlEnableUpgrade = 622800u,
            FsctlSetEncryption = 590039u,
            FsctlEncryptionFsctlIo = 590043u,
            FsctlWriteRawEncrypted = 590047u,
            FsctlReadRawEncrypted = 590051u,
            FsctlCreateUsnJournal = 590055u,
            FsctlReadFileUsnData = 590059u,
            FsctlWriteUsnCloseRecord = 590063u,
            FsctlExtendVolume = 590064u,
            FsctlQueryUsnJournal = 590068u,
            FsctlDeleteUsnJournal = 590072u,
            FsctlMarkHandle = 590076u,
            FsctlSisCopyFile = 590080u,
            FsctlSisLinkFiles = 639236u,
            FsctlHsmMsg = 639240u,
            FsctlNssControl = 622860u,
            FsctlHsmData = 639251u,
            FsctlRecallFile = 590103u,
            FsctlNssRcontrol = 606488u,
            /// <summary>
            /// None of the methods above send these members; any new use must go through
            /// DeviceIoControl with a handle opened on a device that accepts them.
            /// </summary>
            VideoQuerySupportedBrightness = 2294932u,
            VideoQueryDisplayBrightness = 2294936u,
            VideoSetDisplayBrightness = 2294940u,
        }
    }
}
