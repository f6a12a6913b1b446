// Stand-in for the IO card firmware updater (a device job: programming an IO card's firmware
// flashes hardware, which this build does not do). It reports the update as not available and
// touches no device. The updater's own file, IO/IOFirmwareUpdater.cs, stays out. Its version data
// builder is the engine's own (FirmwareVersionDataBuilder over the required versions catalogue).
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.IO;

namespace PRIRORA.AudioEngineLib.IO
{
    public sealed class IOFirmwareUpdater
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(
            "IOFirmwareUpdater", SourceLevels.Information);

        private readonly IODeviceProgrammer m_deviceProgrammer = new IODeviceProgrammer();

        private readonly global::AudioEngine.FirmwareVersionDataBuilder m_versionDataBuilder =
            new global::AudioEngine.FirmwareVersionDataBuilder(new RequiredVersionsCatalogue());
        public IBuildsFirmwareVersionData VersionDataBuilder => m_versionDataBuilder;

        public IOFirmwareUpdater(DspConnections dspConnections, ClockControl clockControl)
        {
        }

        public IODeviceProgrammer DeviceProgrammer => m_deviceProgrammer;

        public sealed class IODeviceProgrammer
        {
            public bool Program(int connectorIndex, int daisyChainIndex, IOCardIndex card, bool isLocal)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0,
                    "IO card {0} firmware update (connector {1}, daisy chain {2}) not available",
                    (int) card, connectorIndex, daisyChainIndex);
                return false;
            }
        }
    }
}
