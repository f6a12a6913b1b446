/*
 * Reports the update-file software version of a DSP sound card to the assigner displays as a
 * single two-line version entry. ListRegistry checks the hardware variant, finds that variant's
 * version file, reads the version from it and sends it with a status text and an export flag.
 * SortStream sends an error entry instead. Every entry carries an empty current version, and
 * button input is ignored.
 */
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
    /// This is a basic assigner function for the DANTE cards that shows the software
    /// version held in the update file on the display
    /// </summary>

    internal sealed class ActivityHelper : AssignerFunction
    {
        private const string UpdateFolderName = "BrooklynSoftware";

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("BrooklynSoftwareVersionListFunction", SourceLevels.Information);

        /// <summary>
        /// Only these three variants have a version file, so a variant that passes the 020 check
        /// but is not listed here is reported as a missing update file.
        /// </summary>
        private static readonly Dictionary<DspSoundCardHardwareVariant, string> VersionFileNames = new Dictionary
            <DspSoundCardHardwareVariant, string>
        {
            {
                DspSoundCardHardwareVariant.e2020Mezzanine,
                "DanteBrooklynSoftware_020_Mezzanine_version.txt"
            },
            { DspSoundCardHardwareVariant.e2020DualA, "DanteBrooklynSoftware_D020X1_version.txt" },
            { DspSoundCardHardwareVariant.e2020DualB, "DanteBrooklynSoftware_D020X3_version.txt" }

        };

        private readonly string dspDisplayName;

        /// <summary>
        /// The function id is the prefix followed by a fixed suffix, so prefix "A" gives
        /// "ADspBrooklynSoftwareVersionData"; displayName only labels log text and the displayed
        /// entry.
        /// </summary>
        public ActivityHelper(string idPrefix, string displayName)
            : base($"{idPrefix}DspBrooklynSoftwareVersionData", AssignerRegularity.Unlimited, 0, 0,
                DisplayAs.TwoLine, null, InputValidity.Switch, OutputValidity.Continuous, DisplayUnits.None,
                LedColourType.None, true)
        {
            dspDisplayName = displayName;
        }

        private string DspDisplayName => dspDisplayName;

        public void ListRegistry(DspSoundCardHardwareVariant variant)
        {
            if (!variant.Is020HardwareVariant())
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    $"{DspDisplayName} unsupported 020 card hardware variant: {variant.ToDescription()}");
                SendVersion(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            var version = ReadRequiredVersion(variant);

            // An empty result covers several cases: update-file access is off, the variant is
            // unmapped, the read fails, or the file has fewer than two lines (ReadLine then
            // returns null).
            if (string.IsNullOrEmpty(version))
            {
                SendVersion(string.Empty, string.Empty, "Error: Missing update file", false);
                return;
            }

            // Export is offered only when a required version was actually read.
            SendVersion(string.Empty, version, "Press and hold button to export update file", true);
        }

        public void SortStream()
        {
            SendVersion(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        private void SendVersion(string currentVersion, string requiredVersion, string status, bool canExport)
        {
            // The display receives a one-element list, and its title joins the display name with a
            // fixed label, for example "DSP Local Dante Expander".
            var eventArgs =
                new VersionListValueEventArgs(new[]
                {
                    new VersionData($"{DspDisplayName} Local Dante Expander", currentVersion, requiredVersion, status, canExport,
                        "Export")
                });

            SendToDisplays(eventArgs);
        }

        /// <summary>
        /// Override the base Input method from base class AssignerFunction
        /// </summary>
        /// <param name="e">EventArg (value) of type ValueEventArgs</param>
        protected override void Input(ValueEventArgs e)
        {
            //do nothing
        }
        private string ReadRequiredVersion(DspSoundCardHardwareVariant variant)
        {
            // When update-file access is off, no file is opened and the empty result below is
            // returned.
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                if (!VersionFileNames.TryGetValue(variant, out var fileName))
                {
                    Log.TraceEvent(TraceEventType.Error, 0,
                        $"{DspDisplayName} unsupported sound card hardware variant: {variant.ToDescription()}");
                    return string.Empty;
                }

                // The path is built from the executable directory, then the BrooklynSoftware
                // folder, then the variant's file name.
                var filePath = Path.Combine(ProcessUtil.ExecutableDirectory, UpdateFolderName, fileName);

                try
                {
                    using (var reader = new StreamReader(filePath))
                    {
                        // The first line is skipped because the version is read from the second
                        // line; any later lines are ignored.
                        reader.ReadLine();
                        var version = reader.ReadLine();
                        return version;
                    }
                }
                catch (Exception e)
                {
                    // Any failure to open or read the file is logged with its path and swallowed,
                    // so callers only ever see an empty string.
                    Log.TraceEvent(TraceEventType.Error, 0,
                        $"ReadRequiredVersion: file '{filePath}' failed with '{e.Message}'");
                }
            }

            return string.Empty;
        }
    }
}
