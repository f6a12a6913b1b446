/*
 * Turns an integer setting into claiming or releasing the IP MIDI timecode port used for MTC
 * reception. The range runs from -1, meaning off, to a maximum taken from the assigner regularity
 * helper. Each hardware update releases the port at -1 and otherwise tries to claim the chosen
 * port, reverting the setting to off when the claim fails.
 */
using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IpMidi;
using PRIRORA.IpMidi.MidiTimecode;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace AudioServer
{
    /// <summary>
    /// Describes a settings function for the IP MIDI port used to receive MIDI Timecode (MTC).
    /// </summary>
    internal sealed class PackageEventArgs : AssistantEditor
    {
        private const Int32 MtcOff = -1; // The default value means MTC reception is off
        private const LedColourType BaseColour = LedColourType.Blue;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MtcPortFunction");
        private static readonly Int32 initialPort = MtcOff;
        private static readonly Int32 maximumPort = AssignerRegularityHelper.Max((AssignerRegularity)78);

        private static readonly String[] legends = new[]
            {
                "MTCP", "MTC Port"
            };

        private readonly IpMidiTimecodePort timecodePort;

        /// <param name="name">Setting name</param>
        /// <param name="commands">The parent cmd set for this settings function</param>
        public PackageEventArgs(String name, CmdLevel commands)
            : base(name, legends, new RealValueEventArgs(initialPort), initialPort, maximumPort, commands: commands)
        {
            // The timecode port is fetched from the IpMidiManager singleton once, at construction,
            // and reused by every claim and release.
            this.timecodePort = Singleton<IpMidiManager>.Instance.IpMidiTimecodePort;

            GenericAssignerFunction.SetBaseColour(BaseColour, true);
        }
      
        protected override void UpdateHardware()
        {
            // initialPort equals MtcOff, so a value of -1 releases the port and any other value,
            // such as 5, claims port 5.
            if(CurrentIntValue == initialPort)
            {
                ReleasePort();
            }
            else
            {
                ClaimPort();
            }
        }

        private void ClaimPort()
        {
            // A failed claim logs a warning and sets the value back to -1, so the setting does not
            // keep showing a port it does not hold.
            if(!timecodePort.TrySetIpMidiPort(CurrentIntValue))
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                                               String.Format("It was not possible to configure IP MIDI port {0} for MTC.",
                                               CurrentIntValue));

                // Revert to MTC off
                SetValue(new RealValueEventArgs(initialPort));
            }
        }

        private void ReleasePort()
        {
            // A failed release is only traced; the setting itself stays at off.
            if(!timecodePort.TryReleaseIpMidiPort())
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not release the timecode IpMidiPort");
            }
        }
    }
}
