/*
 * Publishes the Brooklyn application version available from an update file on disk as a single
 * version-list entry for a DSP's local Dante expander. UpdateVersion checks that the hardware
 * variant is an 020 variant, then reads the second line of that variant's version file and sends
 * one of three outcomes to displays through SendVersionData. ReportConnectionLost sends an error
 * entry. The current-version field is sent empty in every case, and export is enabled only when an
 * available version was read. Input from displays is ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace AudioEngine
{

    sealed class BrooklynSoftwareVersionListFunction : AssignerFunction
    {
        /// <summary>
        /// Maps each supported hardware variant to its version file. A variant missing here makes
        /// ReadAvailableVersion log an error and return empty.
        /// </summary>
        private static readonly Dictionary<DspSoundCardHardwareVariant, string> versionFileNames = new Dictionary<DspSoundCardHardwareVariant, string>() { { DspSoundCardHardwareVariant.HardwareVariant020Mezzanine, "DanteBrooklynSoftware_020_Mezzanine_version.txt" }, { DspSoundCardHardwareVariant.HardwareVariantD020X1, "DanteBrooklynSoftware_D020X1_version.txt" }, { DspSoundCardHardwareVariant.HardwareVariantD020X3, "DanteBrooklynSoftware_D020X3_version.txt" } };

        private const string UpdateFolder = "BrooklynSoftware";
        private static readonly SeverityTraceSource log = new SeverityTraceSource("BrooklynSoftwareVersionListFunction", SourceLevels.Information);
        private readonly string dspDisplayName;
        public BrooklynSoftwareVersionListFunction(string uriPrefix, string dspDisplayName) :
            base(uriPrefix + "DspBrooklynSoftwareVersionData", AssignerRegularity.Singleton, 0, 0, DisplayAs.VersionList, null, InputValidity.NoInput, OutputValidity.Era, DisplayUnits.Generic, LedColourType.Safe_Normal, true)
        {
            this.dspDisplayName = dspDisplayName;
        }

        private string DspDisplayName => dspDisplayName;

        public void UpdateVersion(DspSoundCardHardwareVariant hardwareVariant)
        {
            
            // A rejected variant skips the file read entirely and reports no current version, with
            // export disabled.
            if (!hardwareVariant.Is020HardwareVariant())
            {
                log.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported 020 card hardware variant: " + hardwareVariant.ToDescription());
                SendVersionData(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            string availableVersion = ReadAvailableVersion(hardwareVariant);

            // Empty or null covers every failure in ReadAvailableVersion: update-file access is
            // off, the variant is unmapped, the file is unreadable, or the file has fewer than two
            // lines, in which case ReadLine returns null.
            if (string.IsNullOrEmpty(availableVersion))
            {
                SendVersionData(string.Empty, string.Empty, "Error: Missing update file", false);
                return;
            }

            SendVersionData(string.Empty, availableVersion, "Press and hold button to export update file", true);
        }

        public void ReportConnectionLost()
        {
            SendVersionData(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        void SendVersionData(string currentVersion, string availableVersion, string message, bool exportEnabled)
        {
            // Each send carries exactly one entry, labelled with the DSP display name followed by
            // " Local Dante Expander", with "Export" as the action text.
            var versionArgs = new VersionListValueEventArgs(new VersionData[] { new VersionData(DspDisplayName + " Local Dante Expander", currentVersion, availableVersion, message, exportEnabled, "Export", 0, 0, 0) });
            SendToDisplays(versionArgs);
        }

        /// <summary>
        /// Incoming values are ignored, in line with the InputValidity.NoInput passed to the base
        /// constructor.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            
        }

        /// <summary>
        /// Returns the second line of the variant's file under
        /// ExecutableDirectory/BrooklynSoftware. It returns empty when update files are not
        /// accessible, the variant is unmapped, or reading throws.
        /// </summary>
        private string ReadAvailableVersion(DspSoundCardHardwareVariant hardwareVariant)
        {
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                if (!versionFileNames.TryGetValue(hardwareVariant, out string fileName))
                {
                    log.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported sound card hardware variant: " + hardwareVariant.ToDescription());
                    return string.Empty;
                }

                string filePath = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, UpdateFolder, fileName);

                try
                {
                    using (StreamReader reader = new StreamReader(filePath))
                    {
                        reader.ReadLine(); // skip firmware version
                        return reader.ReadLine(); // application version
                    }
                }
                catch (Exception e)
                {
                    // Any exception while opening or reading the file is logged with its path,
                    // then falls through to the empty return below.
                    log.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", filePath, e.Message);
                }
            }

            return string.Empty;
        }
    }
}
