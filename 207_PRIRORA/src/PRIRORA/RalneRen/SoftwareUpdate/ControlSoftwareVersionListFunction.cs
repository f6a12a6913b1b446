/*
 * Publishes a one-entry version list to the displays, showing the running console version, the
 * version of any update file found on removable media, a status message and whether the update
 * button is enabled. Construction, SetVersionDataName, disk insertion or removal and the end of
 * application initialisation each queue SendInformationToDisplays on the thread pool. A mutex
 * makes those refreshes run one at a time. Each refresh reads the executable version, searches for
 * and verifies an update file through ModuleInitializer unless the application is still
 * initialising, and then derives the status and enable flag from the two versions.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen;

namespace PRIRORA.RalneRen.SoftwareUpdate
{
    public sealed class ControlSoftwareVersionListFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource ComPortsTrace =
            new SeverityTraceSource("ControlSoftwareVersionListFunction", SourceLevels.Information);
        /// <summary>
        /// Label of the single version entry, which is read on each refresh, so SetVersionDataName
        /// requests a new refresh to show a change.
        /// </summary>
        private string _viewVersionDataName = "Control Software";
        /// <summary>
        /// Serialises refreshes that can be queued together, for example a disk event arriving
        /// while a verification is still running.
        /// </summary>
        private readonly Mutex _sendInformationToDisplaysMutex = new Mutex();

        public ControlSoftwareVersionListFunction()
            : base(
                "ControlSoftwareVersionData",
                NetworkTypes.AssignerRegularity.PerConsole,
                0,
                0,
                NetworkTypes.DisplayAs.DisplayAsVersionData,
                null,
                NetworkTypes.InputValidity.InputValid,
                NetworkTypes.OutputValidity.OutputValid,
                NetworkTypes.DisplayUnits.DisplayUnitsUnknown,
                NetworkTypes.LedColourType.Red,
                true
            )
        {
            // This first refresh can run during initialisation, when the update file search is
            // skipped, and ApplicationEndInit queues another refresh afterwards.
            RequestSendInformationToDisplays();
            DiskManager diskManager = FileSystemFuncs.DiskMgr;
            diskManager.DiskAddHandler += (HandleDiskAdded);
            diskManager.DiskRemHandler += (HandleDiskRemoved);
            LifetimeManagement.OnEndInit += ApplicationEndInit;
        }

        public void SetVersionDataName(string versionDataName)
        {
            _viewVersionDataName = versionDataName;
            RequestSendInformationToDisplays();
        }

        /// <summary>
        /// Values coming in from the displays are ignored; this function only sends data.
        /// </summary>
        protected override void Input(NetworkTypes.ValueEventArgs e)
        {
        }

        private void RequestSendInformationToDisplays()
        {
            // Runs the refresh off the caller's thread, because verification may start an external
            // process and block.
            Task.Run((Action) SendInformationToDisplays);
        }

        private void HandleDiskAdded(string path)
        {
            RequestSendInformationToDisplays();
        }

        private void HandleDiskRemoved(string path)
        {
            RequestSendInformationToDisplays();
        }

        private void ApplicationEndInit(object sender, EventArgs e)
        {
            RequestSendInformationToDisplays();
        }

        private void SendInformationToDisplays()
        {
            bool getMutex = false;
            try
            {
                ThreadManager.AddAndSetDebugName("ControlSoftwareVersionListFunction.SendInformationToDisplays");
                try
                {
                    // With no timeout, WaitOne blocks until the mutex is acquired, so concurrent
                    // refreshes wait and then run one after another instead of overlapping.
                    getMutex = _sendInformationToDisplaysMutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // An abandoned mutex is already owned by this thread when the exception is
                    // raised, so the refresh continues and the finally block releases it.
                    getMutex = true;
                }
                if (!getMutex)
                {
                    ComPortsTrace.TraceInformation("Another refresh is already in progress.");
                    return;
                }
                var currentConsoleVersion = ProcessUtil.ExecutableFileVersion;
                // If the running version is unknown, the display gets a single error entry with
                // empty versions and the update disabled, and no update file search takes place.
                if (String.IsNullOrEmpty(currentConsoleVersion))
                {
                    SendToDisplays(new NetworkTypes.VersionListValueEventArgs(
                        new[]
                        {
                            new NetworkTypes.VersionData(_viewVersionDataName, string.Empty, string.Empty, "Error: No current version", false, connector: 0, daisyChainIndex: 0, card: 0)
                        }));
                    return;
                }
                var updateVersion = String.Empty;
                string inFile;
                string fileName;
                // The search is skipped while initialising, which leaves updateVersion empty and
                // produces "No valid update file found" for that refresh.
                if (!LifetimeManagement.ApplicationIsInitialising && 
                    ModuleInitializer.FindUpdateFile(out inFile, out fileName))
                {
                    ComPortsTrace.TraceInformation(String.Format("Found potential update file {0}", inFile));
                    try
                    {
                        // An interim "Verifying update file" entry goes out first, and the final
                        // entry sent at the end of the refresh replaces it.
                        SendToDisplays(new NetworkTypes.VersionListValueEventArgs(new[]
                        {
                            new NetworkTypes.VersionData(_viewVersionDataName, currentConsoleVersion, string.Empty, "Verifying update file", false, connector: 0, daisyChainIndex: 0, card: 0)
                        }));
                        ModuleInitializer.VerifyUpdateFile(inFile, ref updateVersion);
                        ComPortsTrace.TraceInformation(String.Format("Verified update file with version {0}", updateVersion));
                    }
                    catch (SoftwareUpdateException verificationException)
                    {
                        ComPortsTrace.TraceEvent(TraceEventType.Error, 0, "Update file verification failed with: " + verificationException.Message);
                        // Any verification failure resets the version to empty, so the entry
                        // reports no valid update file and the button stays disabled.
                        updateVersion = String.Empty;
                    }
                    catch (Exception verificationException)
                    {
                        ComPortsTrace.TraceEvent(TraceEventType.Error, 0, string.Format("Update file verification failed with: {0}", verificationException));
                        updateVersion = String.Empty;
                    }
                }

                string statusMessage = "Press and hold button to start update";
                if (String.IsNullOrEmpty(updateVersion))
                {

                    statusMessage = "No valid update file found";
                }
                else if (currentConsoleVersion == updateVersion)
                {
                    statusMessage = "Up to date";
                }

                // Enabling needs a non-blank update version that differs from the running one and
                // a Windows Embedded host, so on other hosts the entry is shown but the button
                // stays disabled.
                bool enabledUpdate = !string.IsNullOrWhiteSpace(updateVersion) &&
                                     updateVersion != currentConsoleVersion &&
                                     ProcessUtil.IsRunningOnWindowsEmbedded;
                var versionData = new NetworkTypes.VersionData(_viewVersionDataName, currentConsoleVersion, updateVersion, statusMessage, enabledUpdate, connector: 0, daisyChainIndex: 0, card: 0);
                SendToDisplays(new NetworkTypes.VersionListValueEventArgs(new[] { versionData }));
            }
            catch (Exception ex)
            {
                // Catches everything so a failed refresh is only traced and does not leave a
                // faulted background task.
                ComPortsTrace.TraceEvent(TraceEventType.Error, 0, string.Format("SendInformationToDisplays failed with: {0}", ex));
            }
            finally
            {
                // The mutex is released only if this thread acquired it, and the release must
                // happen on that same thread, which holds because the whole method runs
                // synchronously on one pool thread.
                if (getMutex)
                {
                    _sendInformationToDisplaysMutex.ReleaseMutex();
                }
                // Pool threads are reused, so the debug name set at the start is cleared here on
                // every path.
                ThreadManager.ClearDebugName();
            }
        }
    }
}
