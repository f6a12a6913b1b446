/*
 * Sends the displays a single version row for a DSP's software update file, with the available
 * version read from a per-variant text file beside the executable. SetHardwareVariant checks the
 * variant, calls ReadRequiredVersion and picks the status text and whether the row's action is
 * enabled from the result. ClearHardwareVariant sends an error row. The installed version is
 * always sent empty, and Input ignores what it receives, so this function only pushes data out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal sealed class BrooklynSoftwareVersionListFunction : AssignerFunction
    {
        private const string SoftwareDirectoryName = "BrooklynSoftware";

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("BrooklynSoftwareVersionListFunction", SourceLevels.Information);

        /// <summary>
        /// Only three variants have a version file; a variant that passes the 020 check but is
        /// missing here gets an empty version and is shown as a missing update file.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> VersionFileNames = new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string>
        {
            {
                ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.D020X0Mezzanine,
                "DanteBrooklynSoftware_020_Mezzanine_version.txt"
            },
            {
                ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.D020X1,
                "DanteBrooklynSoftware_D020X1_version.txt"
            },
            {
                ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.D020X3,
                "DanteBrooklynSoftware_D020X3_version.txt"
            }
        };

        private readonly string dspDisplayName;

        public BrooklynSoftwareVersionListFunction(string namePrefix, string dspDisplayName) : base(namePrefix + "DspBrooklynSoftwareVersionData",
            AssignerRegularity.Configuration, 0, 0, DisplayAs.Text, null, InputValidity.Integer,
            OutputValidity.Range, DisplayUnits.unitLess, LedColourType.Default, true)
        {
            this.dspDisplayName = dspDisplayName;
        }

        private string DspDisplayName
        {
            get { return dspDisplayName; }
        }

        public void SetHardwareVariant(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant)
        {
            if (!ConsoleHardwareConfiguration.DspSoundCardHardwareVariantHelpers.Is020HardwareVariant(
                hardwareVariant))
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    DspDisplayName + " unsupported 020 card hardware variant: " +
                    EnumExtensions.ToDescription(hardwareVariant));
                // A rejected variant yields a row with no versions and its action disabled.
                SendVersionData(string.Empty, string.Empty, "Error: No current version", false);
                return;
            }

            string text = ReadRequiredVersion(hardwareVariant);
            // Null, when the file has fewer than two lines, and empty, when access is off, the
            // variant has no entry or the read failed, both end up here.
            if (string.IsNullOrEmpty(text))
            {
                SendVersionData(string.Empty, string.Empty, "Error: Missing update file", false);
                return;
            }

            // This is the only path that enables the row's action.
            SendVersionData(string.Empty, text, "Press and hold button to export update file", true);
        }

        public void ClearHardwareVariant()
        {
            SendVersionData(string.Empty, string.Empty, "Error: Connection lost", false);
        }

        /// <summary>
        /// Each call sends a one-element array that is titled with the DSP display name plus a
        /// fixed suffix, so the display always holds the latest single row for this DSP.
        /// </summary>
        private void SendVersionData(string installedVersion, string availableVersion, string status, bool actionEnabled)
        {
            VersionListValueEventArgs valueEventArgs = new VersionListValueEventArgs(new[]
            {
                new VersionData(DspDisplayName + " Brooklyn Software", installedVersion, availableVersion, status,
                    actionEnabled, 0, 0, 0)
            });
            SendToDisplays(valueEventArgs);
        }

        /// <summary>
        /// Left empty, so input from the displays has no effect on this function.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }

        private string ReadRequiredVersion(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant)
        {
            // When AccessUpdateFiles is false, no file is read and an empty string is returned,
            // which SetHardwareVariant reports as a missing update file.
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                string text;
                if (!VersionFileNames.TryGetValue(hardwareVariant, out text))
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        DspDisplayName + " unsupported sound card hardware variant: " +
                        EnumExtensions.ToDescription(hardwareVariant));
                    return string.Empty;
                }

                // Resolves to the executable directory, then SoftwareDirectoryName, then the
                // variant's file name.
                string text2 = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, SoftwareDirectoryName, text);

                try
                {
                    using (StreamReader streamReader = new StreamReader(text2))
                    {
                        // The first line is skipped and the second is taken as the version; a file
                        // with one line makes ReadLine return null.
                        streamReader.ReadLine();
                        return streamReader.ReadLine();
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, and control falls through to return an
                    // empty string.
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "ReadRequiredVersion: file '{0}' failed with '{1}'", text2, ex.Message);
                }
            }

            return string.Empty;
        }
    }
}
