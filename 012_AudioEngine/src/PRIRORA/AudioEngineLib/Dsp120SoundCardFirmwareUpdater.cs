// Stand-in for the 120 sound card firmware updater (a device job: updating the card's firmware
// flashes hardware, which this build does not do). It keeps the version and variant the DSP
// reports at handshake and reports the update as not available; it touches no device.
using System.Diagnostics;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.Severity;

namespace PRIRORA.AudioEngineLib
{
    internal sealed class Dsp120SoundCardFirmwareUpdater : DspSoundCardFirmwareUpdater
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("Dsp120CardFirmwareUpdater", SourceLevels.Information);

        private readonly string m_dspDisplayName;

        public Dsp120SoundCardFirmwareUpdater(string namePrefix, string dspDisplayName)
        {
            m_dspDisplayName = dspDisplayName;
        }

        internal override void IncreaseProject(DspSoundCardHardwareVariant variant, uint newVersion)
        {
            HardwareVariant = variant;
            CurrentVersion = newVersion;
            s_trace.TraceEvent(TraceEventType.Information, 0,
                "{0} 120 sound card firmware version {1}: firmware update not available", m_dspDisplayName, newVersion);
        }

        internal override void ListMemory()
        {
            CurrentVersion = 0u;
        }
    }
}
