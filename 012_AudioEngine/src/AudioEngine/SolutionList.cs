/*
 * Publishes the firmware versions of six D124 card slots for one connection and offers one export
 * of the D124 firmware file to a removable drive. Each instance reads the required version once,
 * builds six VersionFunction entries prefixed with the connection's redundancy rank, and registers
 * OnVersionsReceived for message 63. Each message is compared against the required version and
 * published slot by slot. The ExportFunction is static: the first instance creates it and all
 * later instances share it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Publishes the firmware versions of the D124 cards and exports the D124 firmware to a removable drive.
    /// </summary>
    internal class SolutionList
    {
        private const string FirmwareDirectoryName = "Firmware124";

        private const string VersionFileName = "Firmware124_version.txt";

        private const string FirmwareFileName = "Firmware124.pof";

        /// <summary>
        /// The array size and both loops use the literal 6 rather than this constant, so all of
        /// them must change together.
        /// </summary>
        private const int CardCount = 6;

        private readonly VersionFunction[] versionFunctions = new VersionFunction[6];

        private readonly uint requiredVersion;

        private readonly string displayName;

        /// <summary>
        /// Shared by every instance; only the first constructor call creates it, so one export
        /// function exists however many instances are built.
        /// </summary>
        private static ExportFunction exportFunction;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("D124CardFirmwareUpdater", SourceLevels.Information);

        public SolutionList(Connection connection)
        {
            requiredVersion = ReadRequiredVersion();
            displayName = connection.DisplayName;
            foreach (int item in Enumerable.Range(0, 6))
            {
                versionFunctions[item] = new VersionFunction(connection.DspRedundancyRank.ToString(), item, this);
            }
            if (exportFunction == null)
            {
                exportFunction = new ExportFunction();
            }
            // Registered last, after the required version and all six entries exist, because the
            // handler uses both.
            connection.LoadQueue(63, OnVersionsReceived);
        }

        /// <summary>
        /// Reads six values from the message in slot order. A required version of zero publishes
        /// the current value, even a zero one, with Missing update file and no flag. Otherwise a
        /// zero value clears the slot, and any other value is flagged only when it differs. For
        /// example, with required 12, a value of 12 gives Up to date without a flag, and 11 gives
        /// Update required with the flag.
        /// </summary>
        private void OnVersionsReceived(DeviceConverter message)
        {
            foreach (int item in Enumerable.Range(0, 6))
            {
                uint num = message.UpdateActivity();
                if (requiredVersion == 0)
                {
                    versionFunctions[item].Publish(num.ToString(), "", "Error: Missing update file", markForUpdate: false);
                }
                else if (num == 0)
                {
                    versionFunctions[item].Clear();
                }
                else
                {
                    bool flag = num != requiredVersion;
                    string text = (flag ? "Update required (refer to install notes)" : "Up to date");
                    versionFunctions[item].Publish(num.ToString(), requiredVersion.ToString(), text, flag);
                }
            }
        }

        /// <summary>
        /// Follows the same rules as the 151 reader: the second line of the file is parsed, and
        /// zero is returned when update files are not accessible, when the line is missing, or when
        /// any read or parse step fails.
        /// </summary>
        private static uint ReadRequiredVersion()
        {
            uint result = 0u;
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                string text = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, "Firmware124", "Firmware124_version.txt");
                try
                {
                    using (StreamReader streamReader = new StreamReader(text))
                    {
                        streamReader.ReadLine();
                        string text2 = streamReader.ReadLine();
                        if (text2 != null)
                        {
                            result = uint.Parse(text2);
                        }
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", new object[2] { text, ex.Message });
                    result = 0u;
                }
            }
            return result;
        }

        private class VersionFunction : AssignerFunction
        {
            private readonly SolutionList owner;

            /// <summary>
            /// Each slot is a unique function at the minimum regular, told apart by its index of 0
            /// to 5.
            /// </summary>
            public VersionFunction(string prefix, int index, SolutionList owner)
                : base(prefix + "DspD124CardVersionData", AssignerRegularity.unique, AssignerRegularityHelper.Min(AssignerRegularity.unique), index, DisplayAs.DspVersionData, null, InputValidity.none, OutputValidity.required, DisplayUnits.Raw, LedColourType.red, ignoreFirstState: true)
            {
                this.owner = owner;
            }

            public void Clear()
            {
                SendToDisplays(new VersionListValueEventArgs());
            }

            /// <summary>
            /// The entry name is the connection display name, then D124 Card, then Index plus one;
            /// for example, a display name of DSP A with Index 2 gives 'DSP A D124 Card 3'.
            /// </summary>
            public void Publish(string currentVersion, string requiredVersion, string status, bool markForUpdate)
            {
                VersionListValueEventArgs value = new VersionListValueEventArgs(new VersionData[] { new VersionData(string.Format("{0} {1} {2}", owner.displayName, "D124 Card", base.Index + 1), currentVersion, requiredVersion, status, markForUpdate, "Update", 0, 0, 0) });
                SendToDisplays(value);
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private class ExportFunction : AssignerFunction
        {
            private const string ExportSubDirectory = "Firmware\\D124";

            public ExportFunction()
                : base("D124CardFirmwareUpdate", AssignerRegularity.unique, AssignerRegularityHelper.Min(AssignerRegularity.unique), 0, DisplayAs.DspFirmwareUpdate, null, InputValidity.pushOneShotExpectMinMax, OutputValidity.required, DisplayUnits.Raw, LedColourType.red, ignoreFirstState: true)
            {
            }

            /// <summary>
            /// Copies the firmware file from the executable's Firmware124 directory into the
            /// Firmware\D124 folder under the export root on the first removable drive. It reports
            /// the start, the finish or a failure as progress popups. With no removable drive it
            /// reports that and stops; any exception during the copy reports failure at zero
            /// progress and is logged.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "User requested D124 card firmware export.");
                ReportProgress(busy: true, "Beginning D124 firmware export", 0);
                DriveInfo driveInfo = Enumerable.FirstOrDefault(DriveInfo.GetDrives(), (DriveInfo drive) => drive.DriveType == DriveType.Removable);
                if (driveInfo == null)
                {
                    ReportProgress(busy: false, "Could not find a removable drive to export to", 0);
                    return;
                }
                try
                {
                    string text = Path.Combine(driveInfo.Name, PRIRORA.TalbeVik.SystemFilePaths.ProductExportRootDirName, "Firmware\\D124");
                    if (!Directory.Exists(text))
                    {
                        Directory.CreateDirectory(text);
                    }
                    string sourceFileName = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, "Firmware124", "Firmware124.pof");
                    string text2 = Path.Combine(text, "Firmware124.pof");
                    // An existing copy is deleted first because File.Copy without the overwrite
                    // flag throws when the target exists.
                    if (File.Exists(text2))
                    {
                        File.Delete(text2);
                    }
                    File.Copy(sourceFileName, text2);
                    ReportProgress(busy: false, "Firmware export finished", 100);
                }
                catch (Exception ex)
                {
                    ReportProgress(busy: false, "Firmware export failed", 0);
                    trace.TraceEvent(TraceEventType.Error, 0, "Could not export firmware with {0}", new object[1] { ex });
                }
            }

            private void ReportProgress(bool busy, string message, int progress)
            {
                SendToDisplays(new ProgressPopupValueEventArgs(busy, message, progress));
            }
        }
    }
}
