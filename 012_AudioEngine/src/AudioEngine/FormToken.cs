using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Function encapsulating the functionality of providing details about the Dante Expanders
    /// firmware version.  Each DSP hardware variant has a firmware image that matches e.g.
    /// Dan020 versions are all MK2 support(but one is for Mezz, X1 or X3).  If other variants
    /// are added for MK2 using the same address then we'll need to add a file to correctly lookup
    /// the version file.
    /// </summary>
    internal sealed class BrooklynSoftwareVersionListFunction : AssignerFunction
    {
        private const string BrooklynSoftwareDirName = "BrooklynSoftware";
        #region Private fields

        private readonly string dspDisplayName;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BrooklynSoftwareVersionListFunction", System.Diagnostics.SourceLevels.Information);

        // When 020 firmware is updated to be a MK2 FPGA image then we'll need to add
        // additional entries.
        private static readonly Dictionary<DspSoundCardHardwareVariant, string> versionFiles = new Dictionary<DspSoundCardHardwareVariant, string>()
        {
            {DspSoundCardHardwareVariant.Mezz020, "DanteBrooklynSoftware_020_Mezzanine_version.txt"},
            {DspSoundCardHardwareVariant.D020X1, "DanteBrooklynSoftware_D020X1_version.txt"},
            {DspSoundCardHardwareVariant.D020X3, "DanteBrooklynSoftware_D020X3_version.txt"},
        };

        #endregion

        #region Private properties

        private string DspDisplayName
        {
            get { return dspDisplayName; }
        }

        #endregion

        public BrooklynSoftwareVersionListFunction(string namePrefix, string displayName) : base(namePrefix + "DspBrooklynSoftwareVersionData", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsVersionData, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Red, true)
        {
            dspDisplayName = displayName;
        }

        /// <summary>
        /// The current version is always sent empty. Only the required version read from the file
        /// is shown.
        /// </summary>
        public void ChangeTemplate(DspSoundCardHardwareVariant variant)
        {
            if (!DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(variant))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, DspDisplayName + " unsupported 020 card hardware variant: " + variant.ToDescription());
                SendVersion(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            // Display version
            string readRequiredVersion = ReadRequiredVersion(variant);
            if (string.IsNullOrEmpty(readRequiredVersion))
            {
                SendVersion(string.Empty, string.Empty, "Error: Missing update file", false);
                return;
            }

            // canUpdate is true only when a version was read.
            SendVersion(string.Empty, readRequiredVersion, "Press and hold button to export update file", true);
        }

        public void IncreaseQueue()
        {
            SendVersion(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        /// <summary>
        /// Helper method to populate version details
        /// </summary>
        /// <param name="currentVersion">Dante Expanders firmware version if it can be read.</param>
        /// <param name="requiredVersion">The version that the DSP firmware will be updated to.</param>
        /// <param name="message">A message instructing how to update the firmware.</param>
        /// <param name="canUpdate">True indicates the update process can be started via the controller e.g. holding an update button.</param>
        private void SendVersion(string currentVersion, string requiredVersion, string message, bool canUpdate)
        {
            VersionListValueEventArgs versionListValueEventArgs = new VersionListValueEventArgs(new[]
            {
                new VersionData(DspDisplayName + " Local Dante Expander", currentVersion, requiredVersion, message, canUpdate, "Export", 0, 0, 0)
            });

            SendToDisplays(versionListValueEventArgs);
        }

        /// <summary>
        /// Input is deliberately empty: the export is handled by the separate export function.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }

        /// <summary>
        /// Returns empty when update files are not accessible, the variant is unmapped, or reading
        /// fails. Callers treat empty as a missing update file.
        /// </summary>
        private string ReadRequiredVersion(DspSoundCardHardwareVariant variant)
        {
            if (global::PRIRORA.UtilsLib.ProcessUtil.AccessUpdateFiles)
            {
                string readableFilename;
                if (!versionFiles.TryGetValue(variant, out readableFilename))
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, DspDisplayName + " unsupported sound card hardware variant: " + variant.ToDescription());
                    return string.Empty;
                }

                string versionFile = Path.Combine(ProcessUtil.ExecutableDirectory, BrooklynSoftwareDirName, readableFilename);

                try
                {
                    using (StreamReader sr = new StreamReader(versionFile))
                    {
                        // The first line of the file is the name; the second line is the version.
                        // A one-line file yields null, which callers also treat as missing.
                        sr.ReadLine(); // read name
                        return sr.ReadLine(); // read version
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", versionFile, ex.Message);
                }
            }

            return string.Empty;
        }
    }

}
