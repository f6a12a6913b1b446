/*
 * Compares the sync card's reported firmware version with a required version read from a file
 * beside the executable, and offers a user-started firmware update. The constructor reads the
 * required version and creates two assigner functions. One shows the current and required versions
 * with a status message. The other runs the update on a background task when it receives input.
 * Each CurrentVersion assignment pushes a fresh version display. The update itself locks a static
 * object, calls SyncCardManager.UpdateFirmware with a progress callback, and reports progress and
 * the outcome to displays.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    internal sealed class ToolbarServiceBuilderType
    {
        private const string VersionFileName = "SyncCardFirmware\\Firmware022Version.txt";
        private const string FirmwareFileName = "SyncCardFirmware\\Firmware022.bin";

        private static readonly SeverityTraceSource m_trace = new SeverityTraceSource("SyncCardFirmwareUpdater", true);

        private readonly SyncCardUpdateVersionAssigableFunction m_syncCardUpdateVersionData;
        private readonly UpdateFirmwareFunction m_updateFirmware;

        /// <summary>
        /// Required version, read once in the constructor; 0 when the version file is missing,
        /// unreadable or has fewer than two lines.
        /// </summary>
        private readonly ushort m_cachedVersion;
        /// <summary>
        /// Last value assigned through CurrentVersion; 0 until the first assignment.
        /// </summary>
        private ushort m_currentVersion;

        public ToolbarServiceBuilderType()
        {
            m_cachedVersion = ReadRequiredVersion(VersionFileName);

            m_syncCardUpdateVersionData = new SyncCardUpdateVersionAssigableFunction();
            var firmwarePath = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFileName);
            m_updateFirmware = new UpdateFirmwareFunction(firmwarePath, this);
        }

        public ushort CurrentVersion
        {
            get { return m_currentVersion; }
            set
            {
                m_currentVersion = value;
                // Only equality counts as up to date, so a card newer than the required version is
                // also offered an update. When the required version failed to load (0), any
                // nonzero current version is offered one too.
                if (m_currentVersion == m_cachedVersion)
                {
                    m_syncCardUpdateVersionData.ShowVersion(m_currentVersion, m_cachedVersion, "Up to date", false);
                }
                else
                {
                    m_syncCardUpdateVersionData.ShowVersion(m_currentVersion, m_cachedVersion,
                        "Press and hold button to start update (refer to install notes)", true);
                }
            }
        }

        /// <summary>
        /// Discards the first line and parses the second as a decimal ushort; with lines "7" and
        /// "150" the result is 150. Any exception, such as a missing file or a non-numeric or
        /// out-of-range line, is logged and gives 0. A file with fewer than two lines also gives 0,
        /// without any trace.
        /// </summary>
        private static ushort ReadRequiredVersion(string fileName)
        {
            ushort requiredVersion = 0;
            var firmwareFile = Path.Combine(ProcessUtil.ExecutableDirectory, fileName);

            try
            {
                using (var reader = new StreamReader(firmwareFile))
                {
                    // discard required hardware version
                    reader.ReadLine();
                    // get required firmware version
                    var versionLine = reader.ReadLine();

                    if (versionLine != null)
                        requiredVersion = ushort.Parse(versionLine);
                }
            }
            catch (Exception ex)
            {
                m_trace.TraceEvent(TraceEventType.Error, 0,
                    "ReadRequiredVersion: file '{0}' failed with '{1}'", firmwareFile, ex.Message);
            }

            return requiredVersion;
        }

        sealed class SyncCardUpdateVersionAssigableFunction : AssignerFunction
        {
            public SyncCardUpdateVersionAssigableFunction()
                : base("SyncCardFirmwareVersionData", AssignerRegularity.PopupModal, 0, 0,
                      DisplayAs.SyncCardFirmwareVersionData, null, InputValidity.None, OutputValidity.OnlyOnPoll,
                      DisplayUnits.NotApplicable, LedColourType.NoSpecialMeaning, true)
            {
            }

            public void ShowVersion(ushort current, ushort required, string message, bool updateNecessary)
            {
                // A version of 0 is displayed as empty text rather than "0", so unknown versions
                // show blank.
                var currentText = current == 0 ? string.Empty : current.ToString(CultureInfo.InvariantCulture);
                var requiredText = required == 0 ? string.Empty : required.ToString(CultureInfo.InvariantCulture);

                var valueEvent = new VersionListValueEventArgs(new[]
                {
                    new VersionData("Sync Card", currentText, requiredText, message, updateNecessary, 0, 0, 0), 
                });

                SendToDisplays(valueEvent);
            }

            /// <summary>
            /// Ignores input; this function only sends version data to displays.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        sealed class UpdateFirmwareFunction : AssignerFunction
        {
            readonly string m_firmwarePath;
            readonly ToolbarServiceBuilderType m_parent;
            public UpdateFirmwareFunction(string firmwarePath, ToolbarServiceBuilderType parent)
                : base("SyncCardFirmwareUpdate", AssignerRegularity.PopupModal, 0, 0,
                DisplayAs.SyncCardFirmwareUpdate, null, InputValidity.RequiredForCorrectOperation,
                OutputValidity.OnlyOnPoll, DisplayUnits.NotApplicable, LedColourType.NoSpecialMeaning, true)
            {
                m_firmwarePath = firmwarePath;
                m_parent = parent;
            }

            /// <summary>
            /// Static, so update requests from any UpdateFirmwareFunction instance run one at a
            /// time instead of overlapping.
            /// </summary>
            static readonly object m_updateSync = new object();

            private void ShowProgress(bool show, string message, int progress)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(show, message, progress));
            }

            private static void OnUpdateProgress(object sender, SyncCardManager.SyncCardUpdateProgressEventArgs e)
            {
                // The cast expects e.Caller to be an UpdateFirmwareFunction; RunUpdate passes the
                // instance itself as the first UpdateFirmware argument, so this static handler can
                // reach it.
                var o = (UpdateFirmwareFunction)e.Caller;
                o.ShowProgress(true, "Updating...", e.ProgressPercent);
            }

            protected override void Input(ValueEventArgs e)
            {
                SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                    "User requested update of Sync Card firmware. Current version {0} Required version {1}",
                    m_parent.CurrentVersion, m_parent.m_cachedVersion);

                // Runs on a thread-pool task so Input returns at once; nothing waits on the task,
                // so results surface only through tracing and the progress popup.
                Task.Factory.StartNew(RunUpdateTask);
            }

            private static void RunUpdate(UpdateFirmwareFunction o)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("RunUpdateTask");

                    lock (m_updateSync)
                    {
                        SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                            "Beginning update of Sync Card firmware.");
                        o.ShowProgress(true, "Update Sync Card firmware...", 0);
                        // The manager's percent drives the progress popup that was shown at 0
                        // above. The bool result selects the success or failure message, and both
                        // close the popup with show set to false.
                        var result = Singleton<SyncCardManager>.Instance.UpdateFirmware(o, OnUpdateProgress,
                            o.m_firmwarePath);
                        if (result)
                        {
                            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                                "Update of Sync Card firmware successful.");
                            o.ShowProgress(false, "Update of Sync Card firmware successful", 100);
                        }
                        else
                        {
                            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0,
                                "Update of Sync Card firmware failed.");
                            o.ShowProgress(false, "Update of Sync Card firmware failed", 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and shown as a failure, and rethrown only when
                    // ProcessUtil.UnhandledExceptionsTerminateProcess is set; the finally clears
                    // the debug name either way.
                    m_trace.TraceEvent(TraceEventType.Error, 0,
                        "RunUpdateTask: Got exception {0}", ex);
                    o.ShowProgress(false, "Update of Sync Card firmware failed", 0);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }

            private void RunUpdateTask()
            {
                RunUpdate(this);
            }
        }
    }
}
