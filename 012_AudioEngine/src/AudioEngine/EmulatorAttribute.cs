using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using TempestProcessUtil = PRIRORA.TempestUtils.ProcessUtil;

namespace AudioEngine
{
    /// <summary>
    ///     System class for retrieving D124 card firmware versions from device hardware and the required version from file.
    /// </summary>
    internal class EmulatorAttribute
    {
        #region Fields

        /// <summary>
        /// Folder under the executable directory that holds both the version file and the firmware
        /// image read by this class.
        /// </summary>
        private const string UpdateComponentName = "Firmware124";
        private const string VersionFileName = "Firmware124_version.txt";
        private const string UpdateFirmwareFileName = "Firmware124.pof";

        /// <summary>
        /// Number of D124 card slots reported; the deploy message carries one version per slot,
        /// read in this order.
        /// </summary>
        private const int CardCount = 6;

        /// <summary>
        /// Static so that only one export function exists no matter how many instances are
        /// constructed; the first constructor creates it and later ones reuse it.
        /// </summary>
        private static D124CardFirmwareExportFunction exportFunction;

        /// <summary>
        ///     The version functions, one per D124 card.
        /// </summary>
        private readonly D124CardVersionFunction[] versionFunctions = new D124CardVersionFunction[CardCount];

        /// <summary>
        ///     The required version read from the version file.
        /// </summary>
        private readonly uint requiredVersion;

        private readonly string displayName;

        #endregion Fields

        #region Constructors

        /// <summary>
        ///     Create a new instance of a Controller D124 subsystem card config status function.
        /// </summary>
        public EmulatorAttribute(Connection connection)
        {
            // Get data from file.
            requiredVersion = ReadRequiredVersion();
            // Used as the first word of each card's display name, so all six cards of one
            // connection share it.
            displayName = connection.DisplayName;

            // Create and add functions.
            foreach (var index in Enumerable.Range(0, CardCount))
            {
                // Versions.
                versionFunctions[index] = new D124CardVersionFunction(connection.DspRedundancyRank.ToString(), index, this);
            }

            // Create the update function once.
            if (exportFunction == null)
            {
                // The function registers itself through its base constructor, so it is kept in a
                // field only to stop it being created twice.
                exportFunction = new D124CardFirmwareExportFunction();
            }

            // The deploy handler reads six versions from each message, so the sender must put
            // exactly CardCount values in the order of the card indices.
            connection.ExitComponent(63,
                message => OnDeploy(message));
        }

        #endregion Constructors

        #region Fields

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("D124CardFirmwareUpdater",
            SourceLevels.Information);

        #endregion Fields

        #region Methods

        /// <summary>
        ///     Deployment callback handler.
        /// </summary>
        private void OnDeploy(AspectToken message)
        {
            foreach (var index in Enumerable.Range(0, CardCount))
            {
                // Each call reads the next value, so every card must read its value even when the
                // result is ignored, or the later cards would get shifted values.
                var version = message.ToggleImage();

                // A missing or unreadable version file is reported before the hardware check, so
                // an absent card still shows the error.
                if (requiredVersion == 0)
                {
                    // Could not read the reference version.
                    versionFunctions[index].SetVersion(version.ToString(), string.Empty, "Error: Missing update file", false);
                }
                else if (version == 0)
                {
                    // Hardware is not present.
                    versionFunctions[index].ClearVersion();
                }
                else
                {
                    // Compare device version to required version.
                    var update = !(version == requiredVersion);
                    // Any mismatch counts as needing an update, including hardware that is newer
                    // than the required version.
                    var statusString = update
                        ? "Update required (refer to install notes)"
                        : "Up to date";

                    // Versions are shown as plain decimal numbers, e.g. 305 stays "305" with no
                    // major/minor split.
                    versionFunctions[index].SetVersion(version.ToString(),
                        requiredVersion.ToString(), statusString, update);
                }
            }
        }

        /// <summary>
        /// read D124 required firmware version (1 number) in file <see cref="VersionFileName"/>.
        /// </summary>
        /// <returns> 0: error</returns>
        private static uint ReadRequiredVersion()
        {
            uint version = 0;

            // When update files are not accessible the method returns 0, which callers treat the
            // same as a missing file.
            if (TempestProcessUtil.AccessUpdateFiles)
            {
                var versionFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, UpdateComponentName, VersionFileName);

                try
                {
                    // Expected layout is a description line followed by the version on line two;
                    // any further lines are ignored.
                    using (StreamReader versionsFile = new StreamReader(versionFilePath))
                    {
                        // Skip description.
                        versionsFile.ReadLine();

                        // Read Version.
                        var versionString = versionsFile.ReadLine();
                        // A file with fewer than two lines leaves the version at 0.
                        if (versionString != null)
                        {
                            // Text that is not a whole number, or is out of uint range, throws and
                            // ends up in the catch below as 0.
                            version = uint.Parse(versionString);
                        }
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, @"ReadRequiredVersion: file '{0}' failed with '{1}'", versionFilePath, ex.Message);
                    // Resets the result in case the failure came after a partial read.
                    version = 0;
                }
            }

            return version;
        }

        #endregion Methods

        #region Nested Types

        /// <summary>
        /// One instance per card slot; Index is the slot number 0..5 and the display shows Index +
        /// 1.
        /// </summary>
        private class D124CardVersionFunction : AssignerFunction
        {
            #region Fields

            /// <summary>
            /// parent
            /// </summary>
            private readonly EmulatorAttribute owner;

            #endregion Fields

            #region Constructors

            /// <summary>
            ///     Create a new instance of a Controller D124 subsystem card function.
            /// </summary>
            public D124CardVersionFunction(string prefix, int index, EmulatorAttribute owner)
                : base(
                    string.Format(CultureInfo.CurrentCulture, "{0}DspD124CardVersionData", prefix),
                    AssignerRegularity.DspProcessCount,
                    AssignerRegularityHelper.Min(AssignerRegularity.DspProcessCount),
                    index,
                    DisplayAs.D124_CARD_VERSION_DATA,
                    null)
            {
                this.owner = owner;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            ///     Clear the version, status and update required variables.
            /// </summary>
            public void ClearVersion()
            {
                // An empty version list removes the row, so absent cards show nothing rather than
                // an error.
                SendToDisplays(new VersionListValueEventArgs());
            }

            /// <summary>
            ///     Update the version, status and update required variables.
            /// </summary>
            public void SetVersion(string currentVersion, string requiredVersion, string status, bool updateRequired)
            {
                var eventArgs = new VersionListValueEventArgs(new[]
                {
                    new VersionData(
                        string.Format(CultureInfo.CurrentCulture, "{0} {1} {2}", owner.displayName, "D124 Card", Index + 1),
                        currentVersion,
                        requiredVersion,
                        status,
                        updateRequired,
                        "Update",
                        0)
                });

                SendToDisplays(eventArgs);
            }

            /// <summary>
            /// Input is ignored.
            /// </summary>
            /// <param name="e"> The event argument</param>
            protected override void Input(ValueEventArgs e)
            {
                // This function provides read access only.
            }

            #endregion Methods
        }

        /// <summary>
        /// Shared by all instances, so its index is fixed at 0 and its name carries no prefix.
        /// </summary>
        private class D124CardFirmwareExportFunction : AssignerFunction
        {
            #region Constructors

            /// <summary>
            ///     Create the D124 card firmware export function.
            /// </summary>
            public D124CardFirmwareExportFunction()
                : base("D124CardFirmwareUpdate",
                    AssignerRegularity.DspProcessCount,
                    AssignerRegularityHelper.Min(AssignerRegularity.DspProcessCount),
                    0,
                    DisplayAs.D124_CARD_FIRMWARE_UPDATE)
            {
            }

            #endregion Constructors

            #region Fields

            private const string ExportDirectoryName = @"Firmware\D124";

            #endregion Fields

            #region Methods

            /// <summary>
            /// The firmware export message will always cause an export when sent.
            /// </summary>
            /// <param name="e"> The event arguments</param>
            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "User requested D124 card firmware export.");

                GenerateProgressPopup(true, "Beginning D124 firmware export", 0);
                // Only the first removable drive found is used; with several drives the choice
                // follows drive enumeration order.
                var driveInfo = DriveInfo.GetDrives().FirstOrDefault(drive => drive.DriveType == DriveType.Removable);
                if (driveInfo == null)
                {
                    GenerateProgressPopup(false, @"Could not find a removable drive to export to", 0);
                    return;
                }

                try
                {
                    // The path ends in Firmware\D124 under the product export root of the drive,
                    // e.g. E:\<export root>\Firmware\D124.
                    var destDir = Path.Combine(driveInfo.Name, SystemFilePaths.ProductExportRootDirName, ExportDirectoryName);
                    if (!Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }

                    var sourceFile = Path.Combine(ProcessUtil.ExecutableDirectory, UpdateComponentName, UpdateFirmwareFileName);
                    var destFile = Path.Combine(destDir, UpdateFirmwareFileName);
                    // File.Copy without overwrite throws if the target exists, so an older export
                    // is deleted first.
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }

                    // A missing source image throws here and is reported as a failed export.
                    File.Copy(sourceFile, destFile);

                    GenerateProgressPopup(false, "Firmware export finished", 100);
                }
                catch (Exception ex)
                {
                    GenerateProgressPopup(false, "Firmware export failed", 0);
                    trace.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
                }
            }

            /// <summary>
            ///     Generate a progress popup event with the specified parameters.
            /// </summary>
            /// <param name="canceled"> Cancellation state. </param>
            /// <param name="message"> Progress message. </param>
            /// <param name="percent"> Progress percentage. </param>
            private void GenerateProgressPopup(bool canceled, string message, int percent)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(canceled, message, percent));
            }

            #endregion Methods
        }

        #endregion Nested Types
    }
}
