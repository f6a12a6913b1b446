/*
 * MTC port setting: an integer from -1 to the highest IP MIDI port, where -1 means no port. Each
 * change handled in UpdateHardware either releases the IP MIDI timecode port, at -1, or asks it to
 * use the chosen port. If that request fails, a warning is logged and the setting is put back to
 * -1.
 */
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IpMidi;
using PRIRORA.IpMidi.MidiTimecode;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class PageManager : TemplateStream
    {
        private const int NoPort = -1;
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("MtcPortFunction");
        private static readonly int DefaultPort = NoPort;

        /// <summary>
        /// The upper limit of the IP MIDI port regularity, so the range runs from NoPort up to this
        /// value.
        /// </summary>
        private static readonly int MaxPort = AssignerRegularityHelper.Max(AssignerRegularity.IpMidiPort);

        private static readonly string[] Legends = {"MTCP", "MTC Port"};

        private readonly IpMidiTimecodePort timecodePort;

        private const LedColourType BaseColour = LedColourType.EightSmallSolid;

        #region Public

        public PageManager(string name, CmdLevel cmdLevel)
            : base(name, Legends, new RealValueEventArgs(DefaultPort),
                DefaultPort, MaxPort, DisplayAs.Integer, cmdLevel)
        {
            // Fetched once from the IpMidiManager singleton and reused for every change.
            timecodePort = Singleton<IpMidiManager>.Instance.IpMidiTimecodePort;
            GenericAssignerFunction.SetBaseColour(BaseColour, true);
        }
        #endregion

        #region Private

        protected override void UpdateHardware()
        {
            if (CurrentIntValue == DefaultPort)
            {
                ReleasePort();
            }
            else
            {
                SetPort();
            }
        }

        private void SetPort()
        {
            if (!timecodePort.TrySetIpMidiPort(CurrentIntValue))
            {
                Log.TraceEvent(TraceEventType.Warning, 0,
                    $"It was not possible to configure IP MIDI port {CurrentIntValue} for MTC.");
                // Falling back to NoPort stops the setting showing a port that was not configured;
                // the origin marks the change as an internal calculation.
                SetValue(new RealValueEventArgs(DefaultPort), false, FunctionNewValueOrigin.InternalCalculation);
            }
        }

        private void ReleasePort()
        {
            // A failed release is only logged, and the setting keeps its NoPort value.
            if (!timecodePort.TryReleaseIpMidiPort())
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Could not release the timecode IpMidiPort");
            }
        }
        #endregion
    }
}
