/*
 * Reports the fitted and required sync card firmware versions to displays and runs firmware
 * updates through two assigners. Construction reads the required version from a text file beside
 * the executable and resolves the firmware path; assigning ExitXmlFile compares the fitted version
 * with the required one and sends the result to displays. Input to the update assigner starts a
 * task that, under a static lock, calls DeviceTypeAspectToken.ExitPlugin with the assigner as
 * caller, relays each progress percentage as a popup, and ends with a success or failure popup.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    sealed class ToolbarManagerAspectToken
    {
        #region Fields

        /// <summary>
        /// Both paths begin with a backslash because GetFullPath appends them directly to a
        /// directory name that has no trailing separator.
        /// </summary>
        private const string RequiredVersionFile = @"\SyncCardFirmware\Firmware022Version.txt";
        private const string FirmwareFile = @"\SyncCardFirmware\Firmware022.bin";

        readonly VersionAssigner versionAssigner;
        readonly UpdateAssigner updateAssigner;
        /// <summary>
        /// Set once in the constructor; 0 when the version file could not be read.
        /// </summary>
        readonly ushort requiredVersion;
        /// <summary>
        /// Written only through the ExitXmlFile setter, which also reports the new value to
        /// displays.
        /// </summary>
        ushort currentVersion;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(@"SyncCardFirmwareUpdater", true);

        #endregion

        #region Construction

        public ToolbarManagerAspectToken()
        {
            // Determine the firmware version number we require.
            this.requiredVersion = ReadRequiredVersion(RequiredVersionFile);
            // Create the assigners.
            this.versionAssigner = new VersionAssigner();
            // The update assigner gets this instance as owner so its Input can log the current and
            // required versions; the firmware path is resolved once, here.
            this.updateAssigner = new UpdateAssigner(GetFullPath(FirmwareFile), this);
        }
        #endregion

        #region Properties

        // Current Firmware version
        // Setting it to a value causes a version message to get sent to displays.
        public ushort ExitXmlFile
        {
            get
            {
                return (this.currentVersion);
            }

            set
            {
                this.currentVersion = value;
                // Example: required 7 and fitted 7 reports Up to date with no update flag; fitted
                // 5 against required 7, or any other mismatch including a higher fitted version,
                // sets the update flag and the button prompt.
                if (this.currentVersion == this.requiredVersion)
                {
                    this.versionAssigner.SendVersion(this.currentVersion, this.requiredVersion, @"Up to date", false);
                }
                else
                {
                    this.versionAssigner.SendVersion(this.currentVersion, this.requiredVersion,
                                                     @"Press and hold button to start update (console power cycle required)", true);
                }
            }
        }

        #endregion

        #region Static Helper Methods

        // Search for file. The supplied filename is relative to the executable's directory.
        private static string GetFullPath(string relativeFileName)
        {
            // Example: an executable in C:\App with "\SyncCardFirmware\Firmware022.bin" yields
            // C:\App\SyncCardFirmware\Firmware022.bin. Whether the file exists is not checked
            // here.
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + relativeFileName;
        }

        // Extract the firmware version required/supported by this product from the required version file.
        private static ushort ReadRequiredVersion(string relativeFileName)
        {
            ushort returnValue;
            string fileName = GetFullPath(relativeFileName);

            // Any failure, including a missing file, a file with fewer than two lines (ReadLine
            // returns null and Parse throws), non-numeric text, or a value above 65535, is logged
            // and yields 0.
            try
            {
                using (StreamReader reader = new StreamReader(fileName))
                {
                    reader.ReadLine(); // Skip first line.
                    returnValue = ushort.Parse(reader.ReadLine()); // Second line contains version.
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                                   @"ReadRequiredVersion: file '{0}' failed with '{1}'",
                                   fileName, e.Message);
                returnValue = 0;
            }

            return returnValue;
        }
        #endregion

        #region Member Classes

        // SendCurrentFirmwareVersion assigner.
        private sealed class VersionAssigner : AssignerFunction
        {
            public VersionAssigner() :
                base(@"SyncCardFirmwareUpdater", AssignerRegularity.OnAssign, 0, 0, DisplayAs.Normal, null, InputValidity.AnyValue, OutputValidity.Boolean, DisplayUnits.NoUnits, LedColourType.Red, true)
            {
            }

            // Display assigned firmware versions. versionFitted and versionCompatible are the numeric firmware versions.
            public void SendVersion(ushort versionFitted, ushort versionCompatible, string message, bool updateAvailable)
            {
                // A version of 0 is shown as an empty string, so an unread required version
                // appears blank rather than as 0.
                string stringVersionFitted = (versionFitted == 0) ? String.Empty : versionFitted.ToString(CultureInfo.InvariantCulture);
                string stringVersionCompatible = (versionCompatible == 0) ? String.Empty : versionCompatible.ToString(CultureInfo.InvariantCulture);
                VersionListValueEventArgs eventArgs = new VersionListValueEventArgs(new VersionData("Sync Card",
                                                                                                    stringVersionFitted,
                                                                                                    stringVersionCompatible,
                                                                                                    message, updateAvailable));

                SendToDisplays(eventArgs);
            }

            #region Overrides

            protected override void Input(ValueEventArgs e)
            {
                // This assigner only sends to displays; it accepts no input.
                throw new NotSupportedException();
            }

            #endregion
        }

        // The ExecuteFirmwareUpdate Assigner.
        private sealed class UpdateAssigner : AssignerFunction
        {
            #region Fields

            // Firmware file.
            private readonly string firmwareFile;
            // Used to access the current firmware version assigners.
            private readonly ToolbarManagerAspectToken owner;

            #endregion

            #region Constructor

            public UpdateAssigner(string firmwareFile, ToolbarManagerAspectToken owner) :
                base(@"SyncCardDoUpdate", AssignerRegularity.OnAssign, 0, 0, DisplayAs.Normal, null, InputValidity.AnyValue, OutputValidity.Boolean, DisplayUnits.NoUnits, LedColourType.Red, true)
            {
                this.firmwareFile = firmwareFile;
                this.owner = owner;
            }

            #endregion

            #region Static Members

            /// <summary>
            /// Static, so one lock serialises updates across every UpdateAssigner instance; a
            /// second request waits, then runs its own full update.
            /// </summary>
            private static readonly object updateLock = new Object();

            #endregion

            #region Methods

            // Send progress update message.
            private void SendProgress(bool visible, string text, int percent, bool finished)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(visible, text, percent, finished));
            }

            // Progress handler for the firmware update.
            private static void OnUpdateProgress(object sender, DeviceTypeAspectToken.DockingPaneAttributeAspectToken e)
            {
                // The cast holds because RunUpdate passes the assigner itself as ExitPlugin's
                // caller; any other caller object here would throw InvalidCastException.
                UpdateAssigner executeFirmwareUpdate = (UpdateAssigner)e.Caller;

                executeFirmwareUpdate.SendProgress(true, @"Updating...", e.ProgressPercent, false);
            }
            #endregion

            #region Overrides

            protected override void Input(ValueEventArgs e)
            {
                // Logs before starting the task, so the request is recorded even while the update
                // waits on the lock; Input returns without waiting for the update to finish.
                PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, @"User requested update of Sync Card firmware. Current version {0} Required version {1}",
                    this.owner.ExitXmlFile, this.owner.requiredVersion);
                // Perform the update in another thread.
                Task.Factory.StartNew(this.PerformUpdate);
            }

            // Perform the actual firmware update (static).
            private static void RunUpdate(UpdateAssigner assigner)
            {
                try
                {
                    // Paired with ShowDevice in the finally block, so ShowDevice runs whether the
                    // update succeeds, fails or throws.
                    CommandTableAspectToken.UncheckRegistry(@"RunUpdateTask");

                    lock (updateLock)     // Lock to prevent concurrent firmware updates.
                    {
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, @"Beginning update of Sync Card firmware.");

                        // Show that the update is starting.
                        assigner.SendProgress(true, @"Update Sync Card firmware...", 0, false);

                         // Do the actual update.
                        bool returnValue = Singleton<DeviceTypeAspectToken>.Instance.ExitPlugin(assigner, OnUpdateProgress, assigner.firmwareFile);

                        // Progress goes to 0 at the start, then through the card's percentages via
                        // OnUpdateProgress, and ends at 100 with finished set on success, or at 0
                        // with finished set on failure.
                        if (returnValue)
                        {
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, @"Update of Sync Card firmware successful.");

                            assigner.SendProgress(true, @"Update of Sync Card firmware successful", 100, true); // Show "update successful" message.
                        }
                        else
                        {
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0, @"Update of Sync Card firmware failed.");

                            assigner.SendProgress(true, @"Update of Sync Card firmware failed", 0, true); // Show "update failed" message.
                        }
                    }
                }
                catch
                {
                    // An exception from ExitPlugin still closes the popup with a failure message
                    // before being rethrown into the task.
                    assigner.SendProgress(true, @"Update of Sync Card firmware failed", 0, true);
                    throw;
                }
                finally
                {
                    CommandTableAspectToken.ShowDevice();
                }
            }

            // Perform the update.
            private void PerformUpdate()
            {
                // Instance wrapper that gives Task.Factory.StartNew a parameterless delegate bound
                // to this assigner.
                RunUpdate(this);
            }
            #endregion
        }
        #endregion
    }
}
