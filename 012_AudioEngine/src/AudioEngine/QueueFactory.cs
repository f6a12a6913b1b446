/*
 * Shows on the version displays the required version of a variant's expander programmer file.
 * DisconnectDisk checks the variant family and reads the required version from a text file beside
 * the executable. It then sends a one-entry version list whose current version is always empty.
 * The button is enabled only when a version was found. SelectFunction sends the connection-lost
 * state. Input is empty, so a button press does nothing in this function.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Software;
using PRIRORA.NetworkTypes.Widget.Widget;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal sealed class QueueFactory : AssignerFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BrooklynSoftwareVersionListFunction", SourceLevels.Information);

        private readonly string dspDisplayName;

        private const string SourceDirName = "BrooklynSoftware";

        /// <summary>
        /// A variant that passes the 020 check but has no entry here is logged, and the display
        /// shows a missing update file.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> versionFiles = new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
        {
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.D020, "DanteBrooklynSoftware_020_Mezzanine_version.txt" },
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.D020X1, "DanteBrooklynSoftware_D020X1_version.txt" },
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.D020X3, "DanteBrooklynSoftware_D020X3_version.txt" }
        };
        public QueueFactory(string instanceName, string displayName)
            : base(instanceName + "DspBrooklynSoftwareVersionData", AssignerRegularity.ProgressPopup, 0, 0, DisplayAs.DspSoftwareVersion, null, InputValidity.Button, OutputValidity.Dependent, DisplayUnits.None)
        {
            dspDisplayName = displayName;
        }

        private string DspDisplayName => dspDisplayName;

        public void DisconnectDisk(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant value)
        {
            if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(value))
            {
                trace.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported 020 card hardware variant: " + value.ToDescription());
                SendVersion(string.Empty, string.Empty, "Error: No current version", false);
            }
            else
            {
                var requiredVersion = ReadRequiredVersion(value);
                // Also catches a null from ReadRequiredVersion, which happens when the file has
                // fewer than two lines.
                if (string.IsNullOrEmpty(requiredVersion))
                {
                    SendVersion(string.Empty, string.Empty, "Error: Missing update file", false);
                }
                else
                {
                    // This is the only state that enables the button.
                    SendVersion(string.Empty, requiredVersion, "Press and hold button to export update file", true);
                }
            }
        }

        public void SelectFunction()
        {
            SendVersion(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        private void SendVersion(string currentVersion, string requiredVersion, string statusDescription, bool buttonState)
        {
            var data = new VersionData[1];
            data[0] = new VersionData(DspDisplayName + " Local Dante Expander", currentVersion, requiredVersion, statusDescription, buttonState, "Export");
            var args = new VersionListValueEventArgs(data);
            SendToDisplays(args);
        }

        protected override void Input(ValueEventArgs e)
        {
        }

        private string ReadRequiredVersion(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant value)
        {
            // Without AccessUpdateFiles, no file is read and the display shows a missing update
            // file.
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                string versionFile;
                if (!versionFiles.TryGetValue(value, out versionFile))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported sound card hardware variant: " + value.ToDescription());
                    return string.Empty;
                }
                var infoFileName = Path.Combine(ProcessUtil.ExecutableDirectory, SourceDirName, versionFile);
                try
                {
                    using (var infoFileReader = new StreamReader(infoFileName))
                    {
                        // The version is on the second line. Example: if the lines are a header
                        // and "1.4.0", the result is "1.4.0". A one-line file gives null.
                        infoFileReader.ReadLine();
                        return infoFileReader.ReadLine();
                    }
                }
                catch (Exception e)
                {
                    // A missing or unreadable file is logged, and execution falls through to
                    // return an empty string.
                    trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", infoFileName, e.Message);
                }
            }

            return string.Empty;
        }
    }
}
