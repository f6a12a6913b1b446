using System.Diagnostics;
using PRIRORA.IpMidi;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.TimecodeLib
{
    /// <summary>
    /// The server start's two timecode steps. Init ("Timecode", early, after the sync cards have
    /// registered their timecode ports): the port manager comes up with its "TIMEman" commands and
    /// the ipMIDI timecode port joins it, so every timecode source is known before the DSP engine and
    /// the automation start. LateInit ("Timecode Settings", after presets and the settings managers):
    /// the source and frame rate the port manager ended up with are reported, and each later change
    /// of them is traced.
    /// </summary>
    public static class TimecodeSetup
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("TimecodeSetup");

        public static void Init()
        {
            TimecodePortManager manager = Singleton<TimecodePortManager>.Instance;
            // The ipMIDI manager's timecode port adds itself to the port manager when it is made.
            Trace.TraceEvent(TraceEventType.Information, 0, "Init: ipMIDI timecode port {0} registered",
                Singleton<IpMidiManager>.Instance.IpMidiTimecodePort.TimecodePortUid);
            foreach (TimecodeSource source in manager.GetAllValidSources())
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Init: timecode port {0}", source);
            }
        }

        public static void LateInit()
        {
            TimecodePortManager manager = Singleton<TimecodePortManager>.Instance;
            Trace.TraceEvent(TraceEventType.Information, 0, "LateInit: timecode source {0}, frame rate {1}",
                manager.CurrentSource?.ToString() ?? "none", manager.FrameRate);
            manager.SourceChangedEvent -= OnSourceChanged;
            manager.SourceChangedEvent += OnSourceChanged;
            manager.FrameRateChangedEvent -= OnFrameRateChanged;
            manager.FrameRateChangedEvent += OnFrameRateChanged;
        }

        private static void OnSourceChanged(object sender, TimecodeSourceValueEventArgs e)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Timecode source now {0}", e.Source);
        }

        private static void OnFrameRateChanged(object sender, CFrameRate e)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Timecode frame rate now {0}", e);
        }
    }
}
