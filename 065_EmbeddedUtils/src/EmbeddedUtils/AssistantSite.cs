/*
 * Wraps Win32 and Enhanced Write Filter (Ewfapi.dll) calls for drive-letter volumes, plus power
 * and restart control. Most public methods take a drive letter, build a device path with
 * ConnectFunction, open an EWF handle with DeployAddin, make one or two EWF calls, and dispose the
 * handle in a finally block, so that handle never outlives the call. UncheckDrive is different: it
 * opens the raw volume, sends two device control requests and returns the still-open handle, which
 * SelectComponent later takes, sends one more request on and disposes. Failures are written to the
 * console and become false or null instead of exceptions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using SafeHandles = Microsoft.Win32.SafeHandles;

namespace PRIRORA.EmbeddedUtils
{
    /// <summary>
    /// Holds no state: every member is static, so calls on different drives share nothing but the
    /// process and its last-error value.
    /// </summary>
    public class AssistantSite
    {
        // File access: 
        [Flags]
        enum PageSerializer : uint
        {
            // Not all objects support all forms of access.
            categorySet = 0,
            optionsID = 1,
            propStoreHeader = 2,
            addressID = 3,
        }

        // Device I/O control codes
        [Flags]
        enum TemplateScope : uint
        {
            /// <summary>
            /// Members are passed straight through as the uint control code of ReplaceControl;
            /// UncheckDrive sends caption and then categoryDisposed, and SelectComponent sends
            /// captionCount.
            /// </summary>
            categorySet = 45,
            optionsID = 2967552,
            propStoreHeader = 2951168,
            addressID = 2967556,
            previousSession = 2967560,
            currentUri = 2967564,
            valuesHeader = 2951180,
            timerList = 2967568,
            variablePosition = 2967572,
            previousFont = 2967576,
            previousCategory = 2951488,
            activeLine = 2951492,
            reasonHeader = 2952192,
            window = 2952196,
            logMap = 2969600,
            captionHeader = 2969604,
            generatorEnabled = 2953344,
            rootWindow = 2953472,
            activeKeywords = 3002368,
            managerEnabled = 3002372,
            outputList = 7,
            variable = 458752,
            addressList = 475140,
            logToken = 507912,
            childHandler = 475148,
            containerPosition = 507920,
            nextLog = 458772,
            windowCollection = 507928,
            parentOptions = 507932,
            keywordsHeader = 458784,
            logCache = 458788,
            queryMap = 458792,
            rootUserData = 507948,
            log = 458800,
            messageAvailable = 458804,
            pathHeader = 458808,
            versionMap = 458812,
            cancelHandle = 458816,
            cancelCollection = 458820,
            lineSet = 475264,
            reasonList = 508036,
            managerList = 508040,
            parentNames = 508104,
            activeUri = 508112,
            managerHandle = 475348,
            lockHandle = 508120,
            rootFilter = 508160,
            messageCache = 508876,
            rootId = 459744,
            fontAvailable = 477184,
            valuesList = 477188,
            idInstance = 477192,
            containerEnabled = 477196,
            lockMap = 477200,
            userDataList = 477204,
            messageDisposed = 477208,
            lineMap = 461824,
            rootContainer = 48,
            lastNames = 3162112,
            dataInstance = 3162116,
            fontCache = 3162120,
            wrapperInitialized = 3194896,
            activeSession = 3194900,
            userDataCollection = 3162136,
            idList = 3162140,
            parentContainer = 3162144,
            messageCount = 3162148,
            windowAvailable = 3162152,
            pathDisposed = 3194924,
            childCancel = 589824,
            managerHeader = 589828,
            urlCollection = 589832,
            versionHandle = 589836,
            handlerSet = 589840,
            logID = 589844,
            caption = 589848,
            captionCount = 589852,
            categoryDisposed = 589856,
            urlID = 589864,
            lockHeader = 589868,
            versionEnabled = 589872,
            lineList = 589883,
            cancelToken = 589884,
            windowList = 639040,
            filterHeader = 589903,
            syncObjectID = 589904,
            dataCollection = 589908,
            rootLock = 589912,
            wrapperInstance = 589916,
            parentMessage = 589920,
            idCollection = 589924,
            categoryCount = 589928,
            activeValues = 589935,
            activeOptions = 589939,
            outputLength = 589940,
            firstCaption = 589944,
            currentId = 589948,
            nameHeader = 589955,
            generatorHeader = 589959,
            options = 589963,
            optionsToken = 589967,
            addressInstance = 589975,
            currentSession = 589976,
            previousGenerator = 589980,
            propStoreHandle = 589984,
            childVariable = 589988,
            nextSession = 589992,
            containerMap = 589996,
            urlPosition = 590003,
            filterInitialized = 606391,
            logInitialized = 590011,
            firstUri = 590012,
            uriLength = 590016,
            pathInstance = 590020,
            namesCount = 622792,
            childUserData = 606415,
            previousMessage = 622800,
            generatorHandle = 590039,
            categoryHeader = 590043,
            nextNode = 590047,
            wrapperCount = 590051,
            currentFilter = 590055,
            nextAddress = 590059,
            previousSyncObject = 590063,
            containerSet = 590064,
            handlerInitialized = 590068,
            urlAvailable = 590072,
            nextValues = 590076,
            childLine = 590080,
            currentVariable = 639236,
            valuesID = 639240,
            previousQuery = 622860,
            variableSet = 639251,
            keywordsEnabled = 590103,
            reasonLength = 606488,
            optionsPosition = 2294932,
            nodeHandle = 2294936,
            userDataHandle = 2294940,
        }

        [Flags]
        enum AssemblyOptions : uint
        {
            categorySet = 1,
            optionsID = 2,
            propStoreHeader = 3,
            addressID = 4,
            previousSession = 5,
            currentUri = 6,
            valuesHeader = 7,
            timerList = 8,
            variablePosition = 9,
            previousFont = 10,
            previousCategory = 11,
            activeLine = 12,
            reasonHeader = 13,
            window = 14,
            logMap = 15,
            captionHeader = 16,
            generatorEnabled = 17,
            rootWindow = 18,
            activeKeywords = 19,
            managerEnabled = 20,
            outputList = 21,
            variable = 22,
            addressList = 23,
            logToken = 24,
            childHandler = 25,
            containerPosition = 26,
            nextLog = 27,
            windowCollection = 28,
            parentOptions = 29,
            keywordsHeader = 30,
            logCache = 31,
            queryMap = 32,
            rootUserData = 33,
            log = 34,
            messageAvailable = 35,
            pathHeader = 36,
            versionMap = 37,
            cancelHandle = 38,
            cancelCollection = 39,
            lineSet = 40,
            reasonList = 41,
            managerList = 42,
            parentNames = 43,
            activeUri = 44,
            managerHandle = 45,
            lockHandle = 46,
            rootFilter = 47,
            messageCache = 48,
            rootId = 49,
            fontAvailable = 50,
            valuesList = 51,
            idInstance = 52,
            containerEnabled = 53,
            lockMap = 54,
            userDataList = 55,
            messageDisposed = 56,
            lineMap = 57,
            rootContainer = 58,
            lastNames = 59,
            dataInstance = 62,
            fontCache = 63,
            wrapperInitialized = 64,
            activeSession = 65,
            userDataCollection = 66,
            idList = 67,
            parentContainer = 68,
            messageCount = 69,
        }

        /// <summary>
        /// Passed as the flags-and-attributes argument when UncheckDrive opens a volume. Inside
        /// methods whose parameter is also named categorySet, the parameter hides this constant,
        /// which is why UncheckDrive has to write AssistantSite.categorySet.
        /// </summary>
        const uint categorySet = 0x20000000;


        #region

        /// <summary>
        /// Binds CreateFile; the .NET FileAccess, FileShare, FileMode and FileAttributes values are
        /// marshaled as plain 4-byte unsigned integers. Failure comes back as an invalid
        /// SafeFileHandle rather than an exception, and SetLastError lets Marshal.GetLastWin32Error
        /// read the reason afterwards.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern SafeHandles.SafeFileHandle NavigateWindow(
            string categorySet, // path
            [MarshalAs(UnmanagedType.U4)] FileAccess optionsID, // read, write, execute
            [MarshalAs(UnmanagedType.U4)] FileShare propStoreHeader, // sharing mode 
            IntPtr addressID, // security descriptor NULL
            [MarshalAs(UnmanagedType.U4)] FileMode previousSession, // creation disposition 
            [MarshalAs(UnmanagedType.U4)] FileAttributes currentUri, // flags and attributes 
            IntPtr valuesHeader // template file 
            );


        /// <summary>
        /// Binds DeviceIoControl. Every caller here passes no input or output buffers, so only the
        /// control code matters, and the ref argument just receives a byte count that nothing
        /// reads.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool ReplaceControl(
            SafeHandles.SafeFileHandle categorySet, // drive handle
            TemplateScope optionsID, //  operation 
            IntPtr propStoreHeader, // in buffer IntPtr.Zero
            uint addressID, // size of input buffer 
            IntPtr previousSession, // out buffer IntPtr.Zero
            uint currentUri, //  output buffer size 
            ref uint valuesHeader, // byte count
            IntPtr timerList //  overlapped information 
            );

        /// <summary>
        /// Binds EwfMgrIsHORMActivated without SetLastError, so callers treat a false result as
        /// "not activated" and log no error code for it.
        /// </summary>
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrIsHORMActivated", CharSet = CharSet.Auto)]
        private static extern bool UncheckDomain(SafeHandles.SafeFileHandle categorySet);
        #endregion

        /// <summary>
        /// Binds EwfMgrActivateHORM; used by SplitTreeNode only after the activation check returns
        /// false.
        /// </summary>
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrActivateHORM", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool AllocateEmulator(SafeHandles.SafeFileHandle categorySet);

        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrDeactivateHORM", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CleanForm(SafeHandles.SafeFileHandle categorySet);

        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrEnable", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DisconnectPlugin(SafeHandles.SafeFileHandle categorySet);

        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrCommit", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool RebuildStream(SafeHandles.SafeFileHandle categorySet);

        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrDisable", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool ViewOptions(SafeHandles.SafeFileHandle categorySet);

        /// <summary>
        /// Binds EwfMgrCommitAndDisableLive; its result is what CopyMethod returns.
        /// </summary>
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrCommitAndDisableLive", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool UncheckActivity(SafeHandles.SafeFileHandle categorySet);

        /// <summary>
        /// Binds EwfMgrOpenProtected with a Unicode path such as the one ConnectFunction builds;
        /// the handle it returns is closed by disposing it.
        /// </summary>
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrOpenProtected", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeHandles.SafeFileHandle DeployAddin(string categorySet);

        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrClose", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool JoinNode(SafeHandles.SafeFileHandle categorySet);

        /// <summary>
        /// Binds EwfMgrGetProtectedVolumeConfig, which returns a pointer to a block allocated by
        /// the library, or IntPtr.Zero on failure; the caller must release the block with
        /// AllocateFile.
        /// </summary>
        [DllImport("Ewfapi.dll", EntryPoint = "EwfMgrGetProtectedVolumeConfig", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CleanProject(SafeHandles.SafeFileHandle categorySet);

        /// <summary>
        /// Binds LocalFree, which returns IntPtr.Zero on success; FormatOptions discards that
        /// result.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr AllocateFile(IntPtr categorySet);

        /// <summary>
        /// Binds SetSuspendState; the three flags are, in order, hibernate instead of sleep, force,
        /// and disable wake events.
        /// </summary>
        [DllImport("Powrprof.dll", EntryPoint = "SetSuspendState", SetLastError = true)]
        private static extern bool ListTreeNode(bool categorySet, bool optionsID, bool propStoreHeader);

        /// <summary>
        /// Binds IsPwrHibernateAllowed, which ExitPane checks before asking to hibernate.
        /// </summary>
        [DllImport("Powrprof.dll", EntryPoint = "IsPwrHibernateAllowed")]
        private static extern bool PublishAssembly();

        /// <summary>
        /// Reads the configuration block for an already opened EWF handle and returns true only
        /// when the 32-bit value at byte offset 4 is zero; a failed fetch logs the error and
        /// returns false. The handle stays owned by the caller.
        /// </summary>
        private static bool FormatOptions(SafeHandles.SafeFileHandle categorySet)
        {
            var optionsID = CleanProject(categorySet);

            if (optionsID == IntPtr.Zero)
            {
                Console.WriteLine("Error calling EwfMgrGetProtectedVolumeConfig: {0:X}.", Marshal.GetLastWin32Error());
                return false;
            }

            // The value is copied out before the block is freed, because the pointer must not be
            // read once AllocateFile has released it.
            var propStoreHeader = Marshal.ReadInt32(optionsID, 4);
            AllocateFile(optionsID);

            // Any nonzero value, as well as the failure path above, gives false, so false does not
            // tell the caller which case happened.
            return propStoreHeader == 0;
        }

        /// <summary>
        /// Turns a drive letter into a device path: 'D' becomes \\.\D:. The character is not
        /// checked, so any char produces a path and a bad letter only shows up later as an open
        /// failure.
        /// </summary>
        private static string ConnectFunction(char categorySet)
        {
            return @"\\.\" + categorySet + ":";
        }

        /// <summary>
        /// Opens the drive's EWF handle, asks FormatOptions for the result and always disposes the
        /// handle. An open failure, a configuration failure and an exception all return false, just
        /// as a nonzero configuration value does.
        /// </summary>
        public static bool FindMemory(char categorySet)
        {
            SafeHandles.SafeFileHandle optionsID = null;
            try
            {
                optionsID = DeployAddin(ConnectFunction(categorySet));

                if (optionsID.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", categorySet, Marshal.GetLastWin32Error());
                    return false;
                }

                return FormatOptions(optionsID);
            }
            catch (Exception exception)
            {
                Console.WriteLine("IsDriveProtected exception: {0}.", exception.Message);
            }
            finally
            {
                // optionsID is still null if DeployAddin threw before assigning, so the null check
                // keeps the finally block from throwing in turn.
                if (optionsID != null)
                {
                    optionsID.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the raw volume, then sends the request logged as the lock and the one logged as
        /// the unmount, in that order. On success the open handle is returned and ownership passes
        /// to the caller, who should hand it to SelectComponent (which disposes it) or dispose it.
        /// Every failure disposes the handle and returns null.
        /// </summary>
        public static SafeHandles.SafeFileHandle UncheckDrive(char categorySet)
        {
            SafeHandles.SafeFileHandle optionsID = null;
            try
            {
                // The caller must have administrative privilege.
                // The file handle that supports FSCTL_LOCK_VOLUME must be opened with FileAccess.read and FileShare.readwrite access.
                optionsID = NavigateWindow(
                    ConnectFunction(categorySet),
                    FileAccess.Read,
                    FileShare.ReadWrite,
                    IntPtr.Zero,
                    FileMode.Open,
                    (FileAttributes)AssistantSite.categorySet,
                    IntPtr.Zero);

                if (optionsID.IsInvalid)
                {
                    Console.WriteLine("CreateFile failed to open drive {0}: {1:X}", categorySet, Marshal.GetLastWin32Error());
                    return null;
                }

                // Receives the byte count from both control requests below; the value is never
                // used, but the ref parameter needs a variable.
                uint propStoreHeader = 0;
                // The second request is only sent once this one succeeds; the existing note above
                // says the handle must be opened read-only with read-write sharing for this kind
                // of lock to work.
                if (!ReplaceControl(
                    optionsID,
                    TemplateScope.caption,
                    IntPtr.Zero,
                    0,
                    IntPtr.Zero,
                    0,
                    ref propStoreHeader,
                    IntPtr.Zero))
                {
                    Console.WriteLine("Failed to lock drive {0}: {1:X}", categorySet, Marshal.GetLastWin32Error());
                    // Disposing on each failure path makes sure the method only ever returns a
                    // handle on which both requests succeeded.
                    optionsID.Dispose();
                    return null;
                }

                if (!ReplaceControl(
                    optionsID,
                    TemplateScope.categoryDisposed,
                    IntPtr.Zero,
                    0,
                    IntPtr.Zero,
                    0,
                    ref propStoreHeader,
                    IntPtr.Zero))
                {
                    Console.WriteLine("Failed to unmount drive {0}: {1:X}", categorySet, Marshal.GetLastWin32Error());
                    optionsID.Dispose();
                    return null;
                }
            }
            catch (Exception e)
            {
                // An exception after the handle was opened disposes it here, because this method
                // has no finally block and the normal path must keep the handle open.
                Console.WriteLine("Error thrown in LockAndUnmountDrive for drive {0}: {1}", categorySet, e.Message);

                if (optionsID != null)
                {
                    optionsID.Dispose();
                }
                return null;
            }
            // Still open at this point; the caller now owns it.
            return optionsID;
        }

        /// <summary>
        /// Sends the captionCount request on a handle from UncheckDrive and returns whether it
        /// succeeded. A null, invalid or closed handle is rejected without disposal; any other
        /// handle is disposed in the finally block whether the request succeeds, fails or throws,
        /// so the caller must not use it afterwards.
        /// </summary>
        public static bool SelectComponent(SafeHandles.SafeFileHandle categorySet)
        {
            if (categorySet == null || categorySet.IsInvalid || categorySet.IsClosed)
            {
                Console.WriteLine("Invalid handle passed in UnlockDrive.");
                return false;
            }

            try
            {
                uint optionsID = 0;
                if (!ReplaceControl(
                        categorySet,        // drive handle
                        TemplateScope.captionCount, // operation 
                        IntPtr.Zero,     // in buffer
                        0,               // size of input buffer 
                        IntPtr.Zero,     // out buffer
                        0,               //  output buffer size 
                        ref optionsID,           // byte count
                        IntPtr.Zero      //  overlapped information 
                        ))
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
                // Runs after both return false paths inside the try as well as on success, so the
                // handle is closed exactly once here.
                categorySet.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Reports whether HORM is activated on the drive. False covers both "not activated" and
        /// every failure to open or query, which callers cannot tell apart from the return value.
        /// </summary>
        public static bool EnableTextFile(char categorySet)
        {
            SafeHandles.SafeFileHandle optionsID = null;
            try
            {
                optionsID = DeployAddin(ConnectFunction(categorySet));

                if (optionsID.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", categorySet, Marshal.GetLastWin32Error());
                    return false;
                }
                return UncheckDomain(optionsID);
            }
            catch (Exception exception)
            {
                Console.WriteLine("EnsureHORMActivated exception: {0}.", exception.Message);
            }
            finally
            {
                if (optionsID != null)
                {
                    optionsID.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Makes sure HORM is activated on the drive: if it already is, it returns true without
        /// calling activate, so repeated calls are harmless. Otherwise the result of the activation
        /// call is returned, with the error code logged when it fails.
        /// </summary>
        public static bool SplitTreeNode(char categorySet)
        {
            SafeHandles.SafeFileHandle optionsID = null;
            try
            {
                optionsID = DeployAddin(ConnectFunction(categorySet));

                if (optionsID.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", categorySet, Marshal.GetLastWin32Error());
                    return false;
                }

                // UncheckDomain reads the current state; true here short-circuits the activation
                // call entirely.
                if (UncheckDomain(optionsID))
                {
                    return true;
                }

                var success = AllocateEmulator(optionsID);

                if (!success)
                {
                    Console.WriteLine("EwfMgrActivateHORM failed for drive {0}: {1:X}.", categorySet, Marshal.GetLastWin32Error());
                }

                return success;
            }
            catch (Exception exception)
            {
                Console.WriteLine("EnsureHORMActivated exception: {0}.", exception.Message);
            }
            finally
            {
                if (optionsID != null)
                {
                    optionsID.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Deactivates HORM if it is active, then commits and disables EWF on the drive. A failed
        /// deactivation is only logged and does not stop the commit, so the return value reflects
        /// only the commit-and-disable call.
        /// </summary>
        public static bool CopyMethod(char categorySet)
        {
            SafeHandles.SafeFileHandle optionsID = null;
            try
            {
                optionsID = DeployAddin(ConnectFunction(categorySet));

                if (optionsID.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", categorySet, Marshal.GetLastWin32Error());
                    return false;
                }

                // The && short-circuits, so CleanForm runs only when HORM is currently activated,
                // and a message is logged only when that deactivation returns false.
                if (UncheckDomain(optionsID) && !CleanForm(optionsID))
                {
                    Console.WriteLine("EwfMgrDeactivateHORM failed for drive {0}: {1:X}.", categorySet, Marshal.GetLastWin32Error());
                }

                // Runs whether or not HORM was active or was deactivated successfully.
                var success = UncheckActivity(optionsID);

                if (!success)
                {
                    Console.WriteLine("EwfMgrCommitAndDisableLive failed for drive {0}: {1:X}.", categorySet, Marshal.GetLastWin32Error());
                }

                return success;
            }
            catch (Exception exception)
            {
                Console.WriteLine("DisableHORMAndUnprotectDrive exception: {0}.", exception.Message);
            }
            finally
            {
                if (optionsID != null)
                {
                    optionsID.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the drive's EWF handle and calls EwfMgrEnable on it, returning that call's result;
        /// open failures and exceptions give false, and the handle is always disposed.
        /// </summary>
        public static bool FreeCondition(char categorySet)
        {
            SafeHandles.SafeFileHandle optionsID = null;
            try
            {
                optionsID = DeployAddin(ConnectFunction(categorySet));

                if (optionsID.IsInvalid)
                {
                    Console.WriteLine("EwfMgrOpenProtected failed for drive {0}: {1:X}.", categorySet, Marshal.GetLastWin32Error());
                    return false;
                }

                var success = DisconnectPlugin(optionsID);

                if (!success)
                {
                    Console.WriteLine("EwfMgrEnable failed for drive {0}: {1:X}.", categorySet, Marshal.GetLastWin32Error());
                }

                return success;
            }
            catch (Exception exception)
            {
                Console.WriteLine("ProtectDrive exception: {0}.", exception.Message);
            }
            finally
            {
                if (optionsID != null)
                {
                    optionsID.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Asks for hibernation only when IsPwrHibernateAllowed reports it is allowed; otherwise it
        /// just logs. Results are written to the console, never returned or thrown, so callers
        /// cannot tell whether the machine actually went down.
        /// </summary>
        public static void ExitPane()
        {
            try
            {
                // Checked first so SetSuspendState is not called with the hibernate flag on a
                // system that disallows hibernation.
                if (!PublishAssembly())
                {
                    Console.WriteLine("Suspend not supported.");
                }
                else if (!ListTreeNode(
                            true,
                            false,
                            false))
                {
                    Console.WriteLine("Suspend failed.");
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error while trying to suspend: {0}.", exception.Message);
            }
        }

        /// <summary>
        /// Calls SetSuspendState with hibernate false, which requests sleep instead; unlike
        /// ExitPane there is no prior capability check, and failure is only logged.
        /// </summary>
        public static void UnregisterTeltanex()
        {
            try
            {
                if (!ListTreeNode(
                            false,
                            false,
                            false))
                {
                    Console.WriteLine("Sleep failed.");
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error while trying to sleep: {0}.", exception.Message);
            }
        }

        /// <summary>
        /// Starts shutdown.exe with -r (restart), -f (force running applications to close) and -t 0
        /// (no delay). Process.Start returns as soon as the process is launched, so this method
        /// does not wait for the restart and only reports a failure to start it.
        /// </summary>
        public static void DeployForm()
        {
            try
            {
                Process.Start("shutdown.exe", "-r -f -t 0");
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error while trying to reboot: {0}.", exception.Message);
            }
        }

        /// <summary>
        /// Starts shutdown.exe with -p (turn off the local computer at once) and -f (force
        /// applications closed); as with DeployForm, only a failure to launch the process is
        /// reported.
        /// </summary>
        public static void PublishAction()
        {
            try
            {
                Process.Start("shutdown.exe", "-p -f");
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error while trying to power off: {0}.", exception.Message);
            }
        }
    }
}
