// Stand-in for the sound card software exporter (a device job: it exports the Dante module's
// software to the 020 sound card). It keeps the variant the DSP reports at handshake and reports
// the export as not available; it touches no device.
using System.Diagnostics;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.Severity;

namespace PRIRORA.AudioEngineLib
{
    internal sealed class DspSoundCardSoftwareExporter
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("DspSoundCardSoftwareExporter", SourceLevels.Information);

        private readonly string m_dspDisplayName;
        private DspSoundCardHardwareVariant? m_hardwareVariant;

        public DspSoundCardSoftwareExporter(string namePrefix, string dspDisplayName)
        {
            m_dspDisplayName = dspDisplayName;
        }

        public void SetCurrentVersionCached(DspSoundCardHardwareVariant hardwareVariant)
        {
            m_hardwareVariant = hardwareVariant;
            s_trace.TraceEvent(TraceEventType.Information, 0,
                "{0} sound card {1}: software export not available", m_dspDisplayName, hardwareVariant);
        }

        public void ClearCurrentVersionCached()
        {
            m_hardwareVariant = null;
        }
    }
}
