/*
 * Reports one version entry to the displays for a DSP's local Dante expander, together with the
 * software version its hardware variant requires. DeleteContext checks that the variant is an 020
 * one and reads the required version from a per-variant text file under the executable's
 * BrooklynSoftware folder. It then sends that version with a status and an update-available flag.
 * UnregisterAspect replaces the entry with a connection-lost error. Every send in this class
 * passes an empty current version, and user input to the function is ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace AudioEngine
{
    internal sealed class AssemblyOptions : AssignerFunction
    {
        #region Private Fields

        /// <summary>
        /// Folder beside the executable that holds the per-variant version files.
        /// </summary>
        private const string SoftwareDirName = "BrooklynSoftware";
        private readonly string dspDisplayName;

        #endregion

        #region Constructors

        public AssemblyOptions(string namePrefix, string displayName)
            : base(namePrefix + "DspBrooklynSoftwareVersionData",
                   AssignerRegularity.Private,
                   0,
                   0,
                   DisplayAs.UpdatableVersionMulticolourLED,
                   null,
                   InputValidity.ValueMandatory,
                   OutputValidity.ReportOnly)
        {
            dspDisplayName = displayName;
        }

        #endregion

        #region Data Members

        private static readonly SeverityTraceSource SeveritySrc = new SeverityTraceSource("BrooklynSoftwareVersionListFunction", SourceLevels.Information);
        /// <summary>
        /// Maps each supported 020 variant to its version file. A variant that passes the 020 check
        /// but has no entry here still ends in an empty result from ReadRequiredVersion.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> UpdateVersionFiles = new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
        {
            {ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw020Mezzanine, "DanteBrooklynSoftware_020_Mezzanine_version.txt"},
            {ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw020X1, "DanteBrooklynSoftware_D020X1_version.txt"},
            {ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Hw020X3, "DanteBrooklynSoftware_D020X3_version.txt"}
        };

        #endregion

        #region Properties

        private string DspDisplayName
        {
            get
            {
                return dspDisplayName;
            }
        }

        #endregion


        #region Public Methods

        public void DeleteContext(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant)
        {
            if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(hardwareVariant))
            {
                SeveritySrc.TraceEvent(TraceEventType.Error, 0, DspDisplayName + @" unsupported 020 card hardware variant: " + hardwareVariant.ToDescription());
                SendVersionData(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }
            // An empty result covers every failure in ReadRequiredVersion, so this caller cannot
            // tell a missing mapping from an unreadable file; the log holds the detail. A null
            // result, from a file with fewer than two lines, is caught by the same test.
            string requiredVersion = ReadRequiredVersion(hardwareVariant);
            if (string.IsNullOrEmpty(requiredVersion))
            {
                SendVersionData(string.Empty, string.Empty, "Error: Missing update file", false);
                return;
            }

            // Only this path sets the update-available flag to true, which goes with the Export
            // action label added in SendVersionData.
            SendVersionData(string.Empty, requiredVersion, "Press and hold button to export update file", true);
        }

        public void UnregisterAspect()
        {
            SendVersionData(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        #endregion

        #region Private Methods

        private void SendVersionData(string currentVersion, string requiredVersion, string status, bool updateAvailable)
        {
            // Builds a single entry named after the DSP, so display name "Main" gives "Main Local
            // Dante Expander", with "Export" as the action label.
            var args = new VersionListValueEventArgs(new[] {new VersionData(DspDisplayName + " Local Dante Expander", currentVersion, requiredVersion, status, updateAvailable, @"Export")});
            SendToDisplays(args);
        }

        protected override void Input(ValueEventArgs e)
        {
        }

        private string ReadRequiredVersion(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant)
        {
            // When the process may not access update files, no file is opened and the version is
            // empty.
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                string versionFile;
                if (!UpdateVersionFiles.TryGetValue(hardwareVariant, out versionFile))
                {
                    SeveritySrc.TraceEvent(TraceEventType.Error, 0, DspDisplayName + @" unsupported sound card hardware variant: " + hardwareVariant.ToDescription());
                    return string.Empty;
                }
                string versionFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, SoftwareDirName, versionFile);
                try
                {
                    using (var reader = new StreamReader(versionFilePath))
                    {
                        // The first line of the file is skipped and the second is taken as the
                        // version; ReadLine returns null when the file has fewer than two lines.
                        reader.ReadLine();
                        return reader.ReadLine();
                    }
                }
                catch (Exception ex)
                {
                    SeveritySrc.TraceEvent(TraceEventType.Error, 0, @"ReadRequiredVersion: file '{0}' failed with '{1}'", versionFilePath, ex.Message);
                }
            }
            return string.Empty;
        }

        #endregion
    }
}
