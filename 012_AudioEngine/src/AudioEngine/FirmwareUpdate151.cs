/*
 * Tracks and displays the firmware version of an external 151 card on one Blacklight port, and
 * lets the user copy the 151 firmware files to a removable drive. External151Card creates two
 * assigner functions, both bound to the port's regular number. The first is a version function,
 * which the card drives from SetDeviceType and SetVersions. The second is an update function,
 * which acts on its own whenever input arrives. SetDeviceType turns a device status into a version
 * number and a display name, and SetVersions then picks the status text by comparing that version
 * with DomainConverter.RequiredVersion. The update function picks its file list from the product
 * family and copies each file from the Firmware151 folder beside the executable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Twin.hc;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using PRIRORA.Severity;
using System.Globalization;

namespace AudioEngine
{
    internal class External151Card
    {
        /// <summary>
        /// Kept so the card can update the version display later; the update function created
        /// beside it is not stored in a field.
        /// </summary>
        readonly External151CardVersionFunction versionFunction;

        static readonly SeverityTraceSource Log = new SeverityTraceSource("External151Card");

        /// <summary>
        /// Initializes a new instance of the <see cref="External151Card"/> class.
        /// </summary>
        public External151Card(int portIndex)
        {
            // Set before either function is created, because both function constructors read
            // BlacklightPortIndex to compute their regular number.
            this.BlacklightPortIndex = portIndex;

            this.versionFunction = new External151CardVersionFunction(this);
            new External151CardUpdateFunction(this);

            // Starts with no version shown. Because ShowNoVersion passes a current version of 0,
            // ShowVersion sends an empty version list, so the status text given there does not
            // reach the displays.
            this.ResetCurrentVersion();
        }

        /// <summary>
        /// Holds the last version passed to SetVersions; ResetCurrentVersion clears only the
        /// display and leaves this value unchanged.
        /// </summary>
        public uint CurrentVersion { get; private set; }
        public int BlacklightPortIndex { get; }

        /// <summary>
        /// Stores the current version, then chooses the status in a fixed order: a required version
        /// of 0 wins over any comparison, so 0 against 0 still reports the missing file. For
        /// example, current 3 with required 5 gives "Update required" with the entry enabled, while
        /// 5 with 5 gives "Up to date".
        /// </summary>
        public void SetVersions(string name, uint currentVersion, uint requiredVersion)
        {
            this.CurrentVersion = currentVersion;

            if (requiredVersion == 0)
            {
                this.versionFunction.ShowVersion(name, this.CurrentVersion, requiredVersion, "Error: Missing update file", false);
            }
            else if (this.CurrentVersion == requiredVersion)
            {
                this.versionFunction.ShowVersion(name, this.CurrentVersion, requiredVersion, "Up to date", true);
            }
            else
            {
                this.versionFunction.ShowVersion(name, this.CurrentVersion, requiredVersion, "Update required (refer to install notes)", true);
            }
        }

        internal void ResetCurrentVersion()
        {
            this.versionFunction.ShowNoVersion();
        }

        /// <summary>
        /// Any device type not listed in this switch leaves both the display and CurrentVersion
        /// unchanged.
        /// </summary>
        public void SetDeviceType(BlacklightDeviceStatus status)
        {
            switch (status.DeviceType)
            {
                // None, Single and Twin all clear the display, and Single and Twin also write an
                // information trace.
                case BlacklightDeviceType.None:
                    this.ResetCurrentVersion();
                    break;
                case BlacklightDeviceType.Single:
                    Log.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Single");
                    this.ResetCurrentVersion();
                    break;
                case BlacklightDeviceType.Twin:
                    Log.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Twin");
                    this.ResetCurrentVersion();
                    break;
                case BlacklightDeviceType.ZenleLin:
                case BlacklightDeviceType.ZenleLinSrc:
                case BlacklightDeviceType.ZenleLinNonSrc:
                case BlacklightDeviceType.ZenleLinLive:
                case BlacklightDeviceType.BLIIBridge:
                case BlacklightDeviceType.XLightBridge:
                {
                    // 32768 is subtracted from LowerVer before display and comparison, so a
                    // LowerVer of 32771 yields version 3.
                    uint version = status.LowerVer - 32768;
                    var name = new StringBuilder();
                    AppendCardName(status.DeviceType, name);
                    // The port's regular number is appended after the card name, which ends in a
                    // space, for example "ZenleLin 151 Card " followed by the port number.
                    name.Append(AssignerRegularityHelper.ToRegular(AssignerRegularity.regular42, this.BlacklightPortIndex));
                    // All six card types are compared against the same
                    // DomainConverter.RequiredVersion.
                    this.SetVersions(name.ToString(), version, DomainConverter.RequiredVersion);
                    break;
                }
            }
        }

        /// <summary>
        /// Every ZenleLin variant falls into the default case and gets the same name.
        /// </summary>
        private static void AppendCardName(BlacklightDeviceType? deviceType, StringBuilder name)
        {
            // Only called from the six card cases in SetDeviceType, where the switch has already
            // matched a value.
            PriroraAssert.Assert(deviceType.HasValue);
            switch (deviceType)
            {
                case BlacklightDeviceType.BLIIBridge:
                    name.Append("BLII Bridge 151 Card ");
                    break;
                case BlacklightDeviceType.XLightBridge:
                    name.Append("X-Light Bridge 151 Card ");
                    break;
                default:
                    name.Append("ZenleLin 151 Card ");
                    break;
            }
        }
    }

    /// <summary>
    /// Export button for the port: any input copies the 151 firmware files to the first removable
    /// drive found, and the input's value is not read.
    /// </summary>
    internal class External151CardUpdateFunction : AssignerFunction
    {
        public External151CardUpdateFunction(External151Card card)
            : base(
                "External151CardFirmwareUpdate",
                AssignerRegularity.regular42,
                AssignerRegularityHelper.ToRegular(AssignerRegularity.regular42, card.BlacklightPortIndex),
                0,
                DisplayAs.ButtonStyle2,
                null,
                InputValidity.Function,
                OutputValidity.Function,
                DisplayUnits.UnitA,
                LedColourType.Default,
                true)
        {
        }

        /// <summary>
        /// Uses a backslash separator and is placed under SystemFilePaths.ProductExportRootDirName
        /// on the drive root.
        /// </summary>
        private const string ExportDirName = "Firmware\\D151";

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("External151CardUpdateFunction", SourceLevels.Information);

        protected override void Input(ValueEventArgs e)
        {
            External151CardUpdateFunction.Log.TraceEvent(TraceEventType.Information, 0, "User requested D151 card firmware export.");

            ShowProgress(true, "Beginning D151 firmware export", 0);
            // Takes the first removable drive in the order DriveInfo.GetDrives returns it, so with
            // several removable drives the choice depends on that order.
            var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);
            if (drive == null)
            {
                // Sends show as false with this message and 0 percent, and returns before anything
                // is created or copied.
                ShowProgress(false, "Could not find a removable drive to export to", 0);
                return;
            }

            try
            {
                var exportDir = System.IO.Path.Combine(drive.Name, SystemFilePaths.ProductExportRootDirName, External151CardUpdateFunction.ExportDirName);
                if (!System.IO.Directory.Exists(exportDir))
                {
                    System.IO.Directory.CreateDirectory(exportDir);
                }

                string[] files;
                // The broadcast family is checked first, so it wins if both flags are set. With
                // neither flag set the list is empty and the export still reports finished at 100
                // percent.
                if (Options.Options.IsBroadcastFamily)
                {
                    {files = new string[] {"Firmware151.pof",
                                    "Firmware151_version.txt",
                                    "DanteSoftware151_SysT_NonSRC.dnt",
                                    "DanteSoftware151_SysT_NonSRC_version.txt",
                                    "DanteSoftware151_SysT_SRC.dnt",
                                    "DanteSoftware151_SysT_SRC_version.txt"};}
                }
                else if (Options.Options.IsLiveFamily)
                {
                    {files = new string[] {"Firmware151.pof",
                                    "Firmware151_version.txt",
                                    "DanteSoftware151_Live_BLIIBridge.dnt",
                                    "DanteSoftware151_Live_BLIIBridge_version.txt",
                                    "DanteSoftware151_Live_XLightBridge.dnt",
                                    "DanteSoftware151_Live_XLightBridge_version.txt"};}
                }
                else
                { files = new string[0]; }

                // Files are copied one at a time with no rollback: if a source file is missing,
                // File.Copy throws and the catch reports failure, but files already copied stay on
                // the drive.
                foreach (var file in files)
                {
                    var source = System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware151", file);
                    var destination = System.IO.Path.Combine(exportDir, file);

                    // File.Copy without the overwrite flag throws when the destination exists, so
                    // a copy left by an earlier export is deleted first.
                    if (System.IO.File.Exists(destination))
                    {
                        System.IO.File.Delete(destination);
                    }

                    System.IO.File.Copy(source, destination);
                }

                ShowProgress(false, "Firmware export finished", 100);

            }
            catch (Exception ex)
            {
                ShowProgress(false, "Firmware export failed", 0);
                // The whole exception goes to the trace, while the popup shows only a generic
                // failure message.
                External151CardUpdateFunction.Log.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", ex);
            }
        }

        private void ShowProgress(bool show, string message, int percent)
        {
            this.SendToDisplays(new ProgressPopupValueEventArgs(show, message, percent));
        }
    }

    /// <summary>
    /// Uses the same display logic as the 051 version function, but always at card index 0 and with
    /// an "Export" action label.
    /// </summary>
    internal sealed class External151CardVersionFunction : AssignerFunction
    {
        public External151CardVersionFunction(External151Card card)
            : base(
                "External151CardVersionData",
                AssignerRegularity.regular42,
                AssignerRegularityHelper.ToRegular(AssignerRegularity.regular42, card.BlacklightPortIndex),
                0,
                DisplayAs.VersionList,
                null,
                InputValidity.Instance,
                OutputValidity.Function,
                DisplayUnits.UnitA,
                LedColourType.Default,
                true)
        {
        }

        internal void ShowNoVersion()
        {
            this.ShowVersion(string.Empty, 0, 0, "Error: No current version", false);
        }

        /// <summary>
        /// A required version of 0 is shown as an empty string. A current version of 0 sends an
        /// empty version list instead of an entry, so name, status and enabled are all dropped
        /// whatever their values are.
        /// </summary>
        public void ShowVersion(string name, uint currentVersion, uint requiredVersion, string status, bool enabled)
        {
            string required = requiredVersion.ToString(CultureInfo.InvariantCulture);
            if (requiredVersion == 0)
                required = "";

            VersionListValueEventArgs events;
            string current = currentVersion.ToString(CultureInfo.InvariantCulture);
            if (currentVersion > 0)
            {
                events = new VersionListValueEventArgs(new VersionData(name, current, required, status, enabled, "Export", 0, 0, 0, null));
            }
            else
            {
                events = new VersionListValueEventArgs();
            }

            this.SendToDisplays(events);
        }

        /// <summary>
        /// Input is ignored; this function only sends to displays.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
