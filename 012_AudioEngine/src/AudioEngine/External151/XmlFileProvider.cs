namespace AudioEngine.External151
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Exports the primary firmware and audio-over-IP firmware to a removable drive
    /// </summary>
    internal class XmlFileProvider : AssignerFunction
    {
        /// <summary>
        /// Firmware export folder on the removable drive
        /// </summary>
        private const string ExportFolder = @"Firmware\D151";

        /// <summary>
        /// The log source
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("External151CardUpdateFunction", true);

        /// <summary>
        /// The removable drive filter function
        /// </summary>
        private static Func<DriveInfo, bool> removableDriveFilter;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFileProvider" /> class.
        /// </summary>
        /// <param name="portPair">
        /// The port pair.
        /// </param>
        public XmlFileProvider(GroupInvoker portPair)
            : base("External151CardFirmwareUpdate", AssignerRegularity.m2060SpecialFunction, AssignerRegularityHelper.ToRegular(AssignerRegularity.m2060SpecialFunction, portPair.BlacklightPortIndex))
        {
        }

        /// <summary>
        /// This method gets called when a value is received from the hardware.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        protected override void Input(ValueEventArgs value)
        {
            // The user action is logged before any drive check, so every request shows up in the
            // trace even if it fails at once.
            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested D151 card firmware export.");
            this.SendProgress(true, "Beginning D151 firmware export", 0);

            var drives = DriveInfo.GetDrives();
            // The delegate is created lazily and cached in a static for later exports.
            if (removableDriveFilter == null)
            {
                removableDriveFilter = IsRemovable;
            }

            // Only the first removable drive found is used; if several are attached, the order
            // from GetDrives decides which one.
            var drive = drives.FirstOrDefault(removableDriveFilter);

            if (drive == null)
            {
                this.SendProgress(false, "Could not find a removable drive to export to", 0);
                return;
            }

            try
            {
                var root = drive.Name;
                // Files go into a folder named after the required version written in invariant
                // digits; when the version read failed, this folder is named "0".
                var targetDirectory = Path.Combine(root, Utils.PathDictionaryServerLayout.UnregisterTextFile, ExportFolder, DockingPaneStack.RequiredVersion.ToString(CultureInfo.InvariantCulture));
                if (!Directory.Exists(targetDirectory))
                {
                    // CreateDirectory also builds any missing parent folders on the drive.
                    Directory.CreateDirectory(targetDirectory);
                }

                string[] fileNames = { DockingPaneStack.activeManager, DockingPaneStack.firstName, DockingPaneStack.wrapperDisposed };
                foreach (var fileName in fileNames)
                {
                    var source = Path.Combine(ProcessUtil.ExecutableDirectory, DockingPaneStack.nextPropStore, fileName);
                    var destination = Path.Combine(targetDirectory, fileName);

                    // An old copy is deleted first because File.Copy without overwrite throws when
                    // the destination exists.
                    if (File.Exists(destination))
                    {
                        File.Delete(destination);
                    }

                    // A missing source file throws here; files copied before it stay on the drive,
                    // and only the general failure message is shown.
                    File.Copy(source, destination);
                }

                this.SendProgress(false, "Firmware export finished", 100);
            }
            catch (Exception e)
            {
                // The popup closes with a failure message, and the exception details go only to
                // the log.
                this.SendProgress(false, "Firmware export failed", 0);
                Log.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", e);
            }
        }

        /// <summary>
        /// Sends the export progress to the displays.
        /// </summary>
        /// <param name="active">
        /// if set to <c>true</c> [active].
        /// </param>
        /// <param name="localisedMessage">
        /// The localised message.
        /// </param>
        /// <param name="percentageComplete">
        /// The percentage complete.
        /// </param>
        private void SendProgress(bool active, string localisedMessage, int percentageComplete)
        {
            this.SendToDisplays(new ProgressPopupValueEventArgs(active, localisedMessage, percentageComplete));
        }

        /// <summary>
        /// Filters removable devices
        /// </summary>
        /// <param name="drive">
        /// The <c>DriveInfo</c> for a drive
        /// </param>
        /// <returns>
        /// <c>true</c> if the drive is removable; otherwise <c>false</c>.
        /// </returns>
        private static bool IsRemovable(DriveInfo drive)
        {
            return drive.DriveType == DriveType.Removable;
        }
    }
}
