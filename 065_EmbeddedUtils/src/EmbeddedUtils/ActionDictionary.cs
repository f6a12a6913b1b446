/*
 * Wraps native Windows calls for an embedded device: reading and changing EWF write protection and
 * HORM state for a drive letter, locking and dismounting a volume, and sleeping, hibernating,
 * rebooting or powering off the machine. Each EWF method builds a device path with GetDriveName,
 * opens its own handle with EwfMgrOpenProtected, makes one query or change, and disposes the
 * handle in a finally block, so no handle is shared between calls. LockAndUnmountDrive is the
 * exception: it returns a handle that is still open and locked, and the caller passes it to
 * UnlockDrive, which unlocks and disposes it. Failures are written to the console, with the Win32
 * error in hex where one is read, and come back as false, null or nothing rather than as
 * exceptions.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PRIRORA.EmbeddedUtils
{
    public class ActionDictionary
    {
        /// <summary>
        /// The flag is passed to CreateFile by casting it to FileAttributes; because that parameter
        /// is marshaled as a raw 32-bit value, the bits reach Win32 unchanged.
        /// </summary>
        const uint FILE_FLAG_NO_BUFFERING = 0x20000000;

        /// <summary>
        /// Callers pass Hibernate as true for hibernation and false for sleep; the other two flags
        /// are always passed as false here.
        /// </summary>
        [DllImport("Powrprof.dll", SetLastError = true)]
        static extern bool SetSuspendState(bool Hibernate, bool ForceCritical, bool DisableWakeEvent);

        /// <summary>
        /// Declared without SetLastError, so a failure reason cannot be read back after this call;
        /// Suspend only branches on the returned bool.
        /// </summary>
        [DllImport("Powrprof.dll")]
        static extern bool IsPwrHibernateAllowed();

        /// <summary>
        /// The managed FileAccess, FileShare, FileMode and FileAttributes values are marshaled as
        /// plain 32-bit numbers, so whatever numeric value each enum member holds is what Win32
        /// receives.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern SafeFileHandle CreateFile(string lpFileName, [MarshalAs(UnmanagedType.U4)] FileAccess dwDesiredAccess, [MarshalAs(UnmanagedType.U4)] FileShare dwShareMode, IntPtr lpSecurityAttributes, [MarshalAs(UnmanagedType.U4)] FileMode dwCreationDisposition, [MarshalAs(UnmanagedType.U4)] FileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// The control code is typed as IoctlFsctl, so only members of that enum can be passed;
        /// every caller here supplies zero pointers and zero sizes because the lock, unlock and
        /// dismount codes take no input or output buffers.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool DeviceIoControl(SafeFileHandle hDevice, IoctlFsctl dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize, IntPtr lpOutBuffer, uint nOutBufferSize, ref uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrActivateHORM(SafeFileHandle ewfHandle);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrDeactivateHORM(SafeFileHandle ewfHandle);

        /// <summary>
        /// The managed name differs from the exported function, which EntryPoint names; callers use
        /// EwfMgIsHORMActivated. With no SetLastError, a false result cannot be told apart from a
        /// failed call.
        /// </summary>
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrIsHORMActivated", CharSet = CharSet.Auto)]
        private static extern bool EwfMgIsHORMActivated(SafeFileHandle ewfHandle);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrEnable(SafeFileHandle ewfHandle);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrCommit(SafeFileHandle ewfHandle);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrDisable(SafeFileHandle ewfHandle);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrCommitAndDisableLive(SafeFileHandle ewfHandle);

        /// <summary>
        /// Unicode is set explicitly so the device path from GetDriveName is passed as a wide
        /// string; the returned SafeFileHandle is what each caller disposes in its finally block.
        /// </summary>
        [DllImport("Ewfapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle EwfMgrOpenProtected(string drive);

        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EwfMgrClose(SafeFileHandle ewfHandle);

        /// <summary>
        /// Returns a pointer to natively allocated configuration data, or IntPtr.Zero on failure;
        /// IsDriveProtected reads it and then releases it with LocalFree.
        /// </summary>
        [DllImport("Ewfapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr EwfMgrGetProtectedVolumeConfig(SafeFileHandle ewfHandle);

        [DllImport("Kernel32", SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// Returns true only when the configuration can be read and the value it checks is 0; a
        /// failed query also returns false, so callers cannot tell an error from an unprotected
        /// drive.
        /// </summary>
        private static bool IsDriveProtected(SafeFileHandle safeHandle)
        {
            IntPtr cfgPtr = EwfMgrGetProtectedVolumeConfig(safeHandle);
            // A zero pointer means the query failed; nothing is allocated, so the method returns
            // before LocalFree.
            if (cfgPtr == IntPtr.Zero)
            {
                Console.WriteLine("Error calling EwfMgrGetProtectedVolumeConfig: {0:X}.", Marshal.GetLastWin32Error());
                return false;
            }

            // Reads the 32-bit integer at byte offset 4 of the native block. This must happen
            // before LocalFree, because the memory is no longer valid after it is freed.
            int currState = System.Runtime.InteropServices.Marshal.ReadInt32(cfgPtr, 4);

            // Frees the block returned above; the return value of LocalFree is not checked.
            LocalFree(cfgPtr);

            // Only 0 counts as protected; every other value returns false.
            return currState == 0;
        }

        /// <summary>
        /// Builds a Win32 device path for a volume, so 'C' becomes \\.\C:. The character is not
        /// checked, so any char is accepted and a bad letter only fails later, when the path is
        /// opened.
        /// </summary>
        private static string GetDriveName(char drive)
        {
            return @"\\.\" + drive + ":";
        }

        /// <summary>
        /// Opens the drive through the EWF API and reports whether IsDriveProtected sees state 0;
        /// an open failure, a failed query or any exception all return false.
        /// </summary>
        public static bool TestSafeHandle(char drive)
        {
            SafeFileHandle safeHandle = null;
            try
            {
                // Any exception from the native call, such as DllNotFoundException when Ewfapi.dll
                // cannot be loaded, is caught below and turned into false.
                safeHandle = EwfMgrOpenProtected(GetDriveName(drive));

                // An invalid handle is still a SafeFileHandle object, so the finally block
                // disposes it even on this early return.
                if (safeHandle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                    return false;
                }

                return IsDriveProtected(safeHandle);
            }
            catch (Exception ex)
            {
                Console.WriteLine("IsDriveProtected exception: {0}.", ex.Message);
                return false;
            }
            finally
            {
                // The handle stays null when EwfMgrOpenProtected throws before returning, so
                // disposal is guarded.
                if (safeHandle != null)
                {
                    safeHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens the volume, locks it and dismounts it, then returns the handle still open so the
        /// lock holds. On any failure it disposes the handle and returns null. The caller owns a
        /// non-null result and releases the lock by passing it to UnlockDrive.
        /// </summary>
        public static SafeFileHandle LockAndUnmountDrive(char drive)
        {
            SafeFileHandle safeHandle = null;
            try
            {
                // The volume is opened for reading with read and write sharing and the
                // no-buffering flag; an invalid handle is checked next rather than thrown as an
                // exception.
                safeHandle = CreateFile(GetDriveName(drive),
                                            FileAccess.Read,
                                            FileShare.ReadWrite,
                                            IntPtr.Zero,
                                            FileMode.Open,
                                            (FileAttributes)FILE_FLAG_NO_BUFFERING,
                                            IntPtr.Zero);

                // The invalid handle is returned as null without being disposed here, since this
                // method has no finally block.
                if (safeHandle.IsInvalid)
                {
                    Console.WriteLine("CreateFile failed to open drive {0}: {1:X}", drive, Marshal.GetLastWin32Error());
                    return null;
                }

                // Lock drive
                uint bytesReturned = 0;
                // The lock is taken first so that the dismount below runs while this handle holds
                // the volume locked; if locking fails, the dismount is never tried.
                if (!DeviceIoControl(safeHandle,
                            IoctlFsctl.FSLockVolume,
                            IntPtr.Zero,
                            0,
                            IntPtr.Zero,
                            0,
                            ref bytesReturned,
                            IntPtr.Zero))
                {
                    Console.WriteLine("Failed to lock drive {0}: {1:X}", drive, Marshal.GetLastWin32Error());
                    // Disposed before returning null, because the caller never receives this
                    // handle and so cannot release it.
                    safeHandle.Dispose();
                    return null;
                }

                //Unmount device
                if (!DeviceIoControl(safeHandle,
                            IoctlFsctl.FSDismount,
                            IntPtr.Zero,
                            0,
                            IntPtr.Zero,
                            0,
                            ref bytesReturned,
                            IntPtr.Zero))
                {
                    // If the dismount fails, disposing the handle also ends the lock taken above,
                    // because the lock belongs to this handle.
                    Console.WriteLine("Failed to unmount drive {0}: {1:X}", drive, Marshal.GetLastWin32Error());
                    safeHandle.Dispose();
                    return null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error thrown in LockAndUnmountDrive for drive {0}: {1}", drive, e.Message);
                // The handle is null if CreateFile itself threw, so disposal is guarded.
                if (safeHandle != null)
                {
                    safeHandle.Dispose();
                }
                return null;
            }
            // Reached only after both the lock and the dismount succeed; the handle is
            // deliberately left undisposed.
            return safeHandle;
        }

        /// <summary>
        /// Takes ownership of a handle from LockAndUnmountDrive: it sends the unlock request and
        /// then always disposes the handle, so the handle cannot be reused after this call,
        /// whatever the result.
        /// </summary>
        public static bool UnlockDrive(SafeFileHandle safeHandle)
        {
            // This check runs before the try, so a rejected handle is not disposed here; a null,
            // invalid or already closed handle returns false straight away.
            if (safeHandle == null || safeHandle.IsInvalid || safeHandle.IsClosed)
            {
                Console.WriteLine("Invalid handle passed in UnlockDrive.");
                return false;
            }
            try
            {
                // Unlock device
                uint bytesReturned = 0;
                // The same bytesReturned pattern as the lock call; the count is not read
                // afterwards.
                if (!DeviceIoControl(safeHandle,
                            IoctlFsctl.FSUnlockVolume,
                            IntPtr.Zero,
                            0,
                            IntPtr.Zero,
                            0,
                            ref bytesReturned,
                            IntPtr.Zero))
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
                // Runs on success, on a failed unlock and on an exception alike, so the caller
                // must not dispose the handle again or use it afterwards.
                safeHandle.Dispose();
            }

            // True only when DeviceIoControl reported success and nothing threw.
            return true;
        }

        /// <summary>
        /// Only reads the state: it opens the drive and returns EwfMgIsHORMActivated's answer
        /// without changing anything. An open failure or an exception returns false, the same as
        /// "not activated".
        /// </summary>
        public static bool EnsureHORMActivated(char drive)
        {
            SafeFileHandle safeHandle = null;

            try
            {
                safeHandle = EwfMgrOpenProtected(GetDriveName(drive));

                if (safeHandle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                    return false;
                }

                return EwfMgIsHORMActivated(safeHandle);
            }
            catch (Exception ex)
            {
                Console.WriteLine("EnsureHORMActivated exception: {0}.", ex.Message);
                return false;
            }
            finally
            {
                if (safeHandle != null)
                {
                    safeHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Activates HORM on the drive's EWF handle unless it is already active. It returns true
        /// when HORM was already on or activation succeeded, and false on open failure, activation
        /// failure or an exception. The handle is disposed in every case, including the early
        /// return.
        /// </summary>
        public static bool ActivateHORMModeAndProtectDrive(char drive)
        {
            SafeFileHandle safeHandle = null;

            try
            {
                safeHandle = EwfMgrOpenProtected(GetDriveName(drive));

                if (safeHandle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                    return false;
                }

                // Returning early when HORM is already active makes repeated calls harmless and
                // avoids calling EwfMgrActivateHORM a second time.
                if (EwfMgIsHORMActivated(safeHandle))
                {
                    // Already activated
                    return true;
                }

                // The Win32 error is read right after the call, before any other native call can
                // overwrite it.
                bool result = EwfMgrActivateHORM(safeHandle);
                if (!result)
                {
                    Console.WriteLine("EwfMgrActivateHORM failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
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
                if (safeHandle != null)
                {
                    safeHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Turns HORM off if it is active, then commits and disables the overlay live. Only the
        /// commit step decides the return value, so a failed HORM deactivation is logged but can
        /// still end in true.
        /// </summary>
        public static bool DeactivateHORMModeAndUnprotectDrive(char drive)
        {
            SafeFileHandle safeHandle = null;

            try
            {
                safeHandle = EwfMgrOpenProtected(GetDriveName(drive));

                if (safeHandle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                    return false;
                }

                if (EwfMgIsHORMActivated(safeHandle))
                {
                    // A failure here is only logged; the method goes on to the commit and disable
                    // step below.
                    if (!EwfMgrDeactivateHORM(safeHandle))
                    {
                        Console.WriteLine("EwfMgrDeactivateHORM failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                    }
                }

                // Runs whether or not HORM was active or was deactivated; its bool is the method's
                // result.
                bool result = EwfMgrCommitAndDisableLive(safeHandle);
                if (!result)
                {
                    Console.WriteLine("EwfMgrCommitAndDisableLive failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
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
                if (safeHandle != null)
                {
                    safeHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Enables EWF protection on the drive with EwfMgrEnable alone, leaving HORM untouched. It
        /// returns the call's result, and false on open failure or an exception.
        /// </summary>
        public static bool ProtectDrive(char drive)
        {
            SafeFileHandle safeHandle = null;

            try
            {
                safeHandle = EwfMgrOpenProtected(GetDriveName(drive));

                if (safeHandle.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
                    return false;
                }

                // Protect drive

                bool result = EwfMgrEnable(safeHandle);
                if (!result)
                {
                    Console.WriteLine("EwfMgrEnable failed for drive {0}: {1:X}.", drive, Marshal.GetLastWin32Error());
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
                if (safeHandle != null)
                {
                    safeHandle.Dispose();
                }
            }
        }

        /// <summary>
        /// Hibernates the machine only when IsPwrHibernateAllowed reports true, by calling
        /// SetSuspendState with Hibernate set to true; otherwise it logs that hibernation is not
        /// supported. Nothing is returned, so callers learn of failures only through console
        /// output.
        /// </summary>
        public static void Suspend()
        {
            try
            {
                if (IsPwrHibernateAllowed())
                {
                    // When the call succeeds, the machine hibernates, and execution continues here
                    // only after it resumes.
                    if (!SetSuspendState(true, false, false))
                    {
                        Console.WriteLine("Suspend failed.");
                    }
                }
                else
                {
                    Console.WriteLine("Suspend not supported.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while trying to suspend: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Calls SetSuspendState with Hibernate false to enter sleep; unlike Suspend it makes no
        /// availability check first, and failures are only logged.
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
            catch (Exception ex)
            {
                Console.WriteLine("Error while trying to sleep: {0}.", ex.Message);
            }
        }

        public static void Reboot()
        {
            try
            {
                // Restarts at once (-r) with a zero delay (-t 0), forcing applications to close
                // (-f). Process.Start returns as soon as shutdown.exe is launched, so only a
                // failure to start it is caught here.
                System.Diagnostics.Process.Start("shutdown.exe", "-r -f -t 0");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while trying to reboot: {0}.", ex.Message);
            }
        }

        public static void Shutdown()
        {
            try
            {
                // Powers the machine off at once (-p), forcing applications to close (-f); as with
                // Reboot, only a failure to launch shutdown.exe is reported.
                System.Diagnostics.Process.Start("shutdown.exe", "-p -f");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while trying to power off: {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Named device-type numbers, stored as 32-bit unsigned values in the same width as the
        /// control codes.
        /// </summary>
        [Flags]
        enum FileDevice : uint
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
            Pmi = 69
        }

        /// <summary>
        /// The control codes passed straight to DeviceIoControl as dwIoControlCode; the methods
        /// here send FSLockVolume, FSUnlockVolume and FSDismount.
        /// </summary>
        [Flags]
        enum IoctlFsctl : uint
        {
            StorageBase = 45,
            StorageCheckVerify = 2967552,
            StorageCheckVerify2 = 2951168,
            StorageMediaRemoval = 2967556,
            StorageEjectMedia = 2967560,
            StorageLoadMedia = 2967564,
            StorageLoadMedia2 = 2951180,
            StorageReserve = 2967568,
            StorageRelease = 2967572,
            StorageFindNewDevices = 2967576,
            StorageEjectionControl = 2951488,
            StorageMcnControl = 2951492,
            StorageGetMediaTypes = 2952192,
            StorageGetMediaTypesEx = 2952196,
            StorageResetBus = 2969600,
            StorageResetDevice = 2969604,
            StorageGetDeviceNumber = 2953344,
            StoragePredictFailure = 2953472,
            StorageObsoleteResetBus = 3002368,
            StorageObsoleteResetDevice = 3002372,
            DiskBase = 7,
            DiskGetDriveGeometry = 458752,
            DiskGetPartitionInfo = 475140,
            DiskSetPartitionInfo = 507912,
            DiskGetDriveLayout = 475148,
            DiskSetDriveLayout = 507920,
            DiskVerify = 458772,
            DiskFormatTracks = 507928,
            DiskReassignBlocks = 507932,
            DiskPerformance = 458784,
            DiskIsWritable = 458788,
            DiskLogging = 458792,
            DiskFormatTracksEx = 507948,
            DiskHistogramStructure = 458800,
            DiskHistogramData = 458804,
            DiskHistogramReset = 458808,
            DiskRequestStructure = 458812,
            DiskRequestData = 458816,
            DiskControllerNumber = 458820,
            DiskSmartGetVersion = 475264,
            DiskSmartSendDriveCommand = 508036,
            DiskSmartRcvDriveData = 508040,
            DiskUpdateDriveSize = 508104,
            DiskGrowPartition = 508112,
            DiskGetCacheInformation = 475348,
            DiskSetCacheInformation = 508120,
            DiskDeleteDriveLayout = 508160,
            DiskFormatDrive = 508876,
            DiskSenseDevice = 459744,
            DiskCheckVerify = 477184,
            DiskMediaRemoval = 477188,
            DiskEjectMedia = 477192,
            DiskLoadMedia = 477196,
            DiskReserve = 477200,
            DiskRelease = 477204,
            DiskFindNewDevices = 477208,
            DiskGetMediaTypes = 461824,
            ChangerBase = 48,
            ChangerGetParameters = 3162112,
            ChangerGetStatus = 3162116,
            ChangerGetProductData = 3162120,
            ChangerSetAccess = 3194896,
            ChangerGetElementStatus = 3194900,
            ChangerInitializeElementStatus = 3162136,
            ChangerSetPosition = 3162140,
            ChangerExchangeMedium = 3162144,
            ChangerMoveMedium = 3162148,
            ChangerReinitializeTarget = 3162152,
            ChangerQueryVolumeTags = 3194924,
            FSRequestOplockLevel1 = 589824,
            FSRequestOplockLevel2 = 589828,
            FSRequestBatchOplock = 589832,
            FSOplockBreakAcknowledge = 589836,
            FSOpBatchAckClosePending = 589840,
            FSOplockBreakNotify = 589844,
            /// <summary>
            /// Sent by LockAndUnmountDrive before FSDismount, and undone through FSUnlockVolume in
            /// UnlockDrive.
            /// </summary>
            FSLockVolume = 589848,
            FSUnlockVolume = 589852,
            FSDismount = 589856,
            FSIsVolumeMounted = 589864,
            FSIsPathnameValid = 589868,
            FSMarkVolumeDirty = 589872,
            FSQueryRetrievalPointers = 589883,
            FSGetCompression = 589884,
            FSSetCompression = 639040,
            FSMarkAsSystemHive = 589903,
            FSOplockBreakAckNo2 = 589904,
            FSInvalidateVolumes = 589908,
            FSQueryFatBpb = 589912,
            FSRequestFilterOplock = 589916,
            FSFileSystemGetStatistics = 589920,
            FSGetNtfsVolumeData = 589924,
            FSGetNtfsFileRecord = 589928,
            FSGetVolumeBitmap = 589935,
            FSGetRetrievalPointers = 589939,
            FSMoveFile = 589940,
            FSIsVolumeDirty = 589944,
            FSGetHfsInformation = 589948,
            FSAllowExtendedDasdIo = 589955,
            FSReadPropertyData = 589959,
            FSWritePropertyData = 589963,
            FSFindFilesBySid = 589967,
            FSDumpPropertyData = 589975,
            FSSetObjectId = 589976,
            FSGetObjectId = 589980,
            FSDeleteObjectId = 589984,
            FSSetReparsePoint = 589988,
            FSGetReparsePoint = 589992,
            FSDeleteReparsePoint = 589996,
            FSEnumUsnData = 590003,
            FSSecurityIdCheck = 606391,
            FSReadUsnJournal = 590011,
            FSSetObjectIdExtended = 590012,
            FSCreateOrGetObjectId = 590016,
            FSSetSparse = 590020,
            FSSetZeroData = 622792,
            FSQueryAllocatedRanges = 606415,
            FSEnableUpgrade = 622800,
            FSSetEncryption = 590039,
            FSEncryptionFsctlIo = 590043,
            FSWriteRawEncrypted = 590047,
            FSReadRawEncrypted = 590051,
            FSCreateUsnJournal = 590055,
            FSReadFileUsnData = 590059,
            FSWriteUsnCloseRecord = 590063,
            FSExtendVolume = 590064,
            FSQueryUsnJournal = 590068,
            FSDeleteUsnJournal = 590072,
            FSMarkHandle = 590076,
            FSSisCopyFile = 590080,
            FSSisLinkFiles = 639236,
            FSHsmMsg = 639240,
            FSNssControl = 622860,
            FSHsmData = 639251,
            FSRecallFile = 590103,
            FSNssRcontrol = 606488,
            VideoQuerySupportedBrightness = 2294932,
            VideoQueryDisplayBrightness = 2294936,
            VideoSetDisplayBrightness = 2294940
        }

        /// <summary>
        /// Names for the buffer transfer methods, values 0 to 3, as 32-bit unsigned values.
        /// </summary>
        [Flags]
        enum IoctlMethod : uint
        {
            Buffered = 0,
            InDirect = 1,
            OutDirect = 2,
            Neither = 3
        }
    }
}
