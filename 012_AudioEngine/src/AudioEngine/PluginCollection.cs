/*
 * Holds the static configuration shared by every firmware updater instance: a trace source, the
 * firmware folder name, and three tables keyed by sound card hardware variant. The tables give the
 * programmer file, the version file, and the groups of device names a cable must carry. All three
 * tables have keys for Non020, Emulated and TotalRecall, so lookups succeed only for those
 * variants.
 */
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.AudioEngineLib;
using PRIRORA.TempestUtils;
using PRIRORA.AudioEngineLib.UsbBlaster;
using AudioEngine;
using PRIRORA.RalneRen.Platform;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    sealed partial class PluginCollection : DspSoundCardFirmwareUpdater
    {
        /// <summary>
        /// Traces from all instances go to the one source named "Dsp020CardFirmwareUpdater", at
        /// verbose level.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new
            SeverityTraceSource("Dsp020CardFirmwareUpdater", SourceLevels.Verbose);

        /// <summary>
        /// The subfolder of the executable directory where both programmer files and version files
        /// are looked up.
        /// </summary>
        private const string FirmwareFolder = "MadiMaxFirmware";
        /// <summary>
        /// Used by UpdateFirmware to choose the file passed to CopyBuilder. Emulated and
        /// TotalRecall share the same file.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> ProgrammerFiles =
            new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> {
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Non020, "MADIMax.cdf" },
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Emulated, "MADIMax_5CGXFC9E7F31C8N.cdf" },
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.TotalRecall, "MADIMax_5CGXFC9E7F31C8N.cdf" } };

        /// <summary>
        /// Used by ReadRequiredVersion. The variants are paired in the same way as in
        /// ProgrammerFiles, so the version read and the file programmed come from matching entries.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> VersionFiles =
            new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, string> {
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Non020, "MADIMax_version.txt" },
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Emulated, "MADIMax_version_5CGXFC9E7F31C8N.txt" },
            { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.TotalRecall, "MADIMax_version_5CGXFC9E7F31C8N.txt" } };

        /// <summary>
        /// Each inner array is one group. A cable qualifies if it lists every name in any one
        /// group. Non020 has two alternative groups, and the other two variants each have one.
        /// </summary>
        private static readonly Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, List<string[]>> FirmwareDevices =
            new Dictionary<ConsoleHardwareConfiguration.DspSoundCardHardwareVariant, List<string[]>> {
                { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Non020, new List<string[]> {
                    new[] { "EP4CGX75", "5M1270Z/EPM1270" },
                    new[] { "EP4CGX50", "5M1270Z/EPM1270" } } },
                { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.Emulated,
                    new List<string[]>{ new[] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" } } },
                { ConsoleHardwareConfiguration.DspSoundCardHardwareVariant.TotalRecall,
                    new List<string[]>{ new[] { "5CGTFD9(A5|C5|D5|E5)/..", "5M1270Z/EPM1270" } } }
            };
    }
}
