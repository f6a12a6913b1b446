/*
 * Hosts one MIDI input. The constructor builds a MIDI signal destination from the index and
 * subscribes to its message event, so each detected message goes to the base class's
 * ProcessActivity. The destination is exposed as Dest for routing. Only MidiInputActionEventArgs
 * settings are accepted, and Dispose detaches the handler before disposing the destination.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class MidiInputActionHost : InputActionHost
    {
        private MidiSignalDest _midiSignalDest;
        public MidiInputActionHost(int index, InputAction.FireHandler fireHandler) : base(fireHandler)
        {
            // Destination numbers are one above the zero-based index, so index 2 yields
            // destination 3.
            MidiSignalDest = new MidiSignalDest(index + 1);
            MidiSignalDest.DetectedMessage += OnDetectedMessage;
        }

        public override bool IsRoutable
        {
            get { return true; }
        }

        private MidiSignalDest MidiSignalDest
        {
            get { return _midiSignalDest; }
            set { _midiSignalDest = value; }
        }

        internal override ITriggerSignalDest Dest
        {
            get { return MidiSignalDest; }
        }

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is MidiInputActionEventArgs;
        }

        private void OnDetectedMessage(object sender, MidiInputEventArgs e)
        {
            ProcessActivity(e);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                    return;
                MidiSignalDest midiSignalDest = MidiSignalDest;
                if (midiSignalDest == null)
                    return;
                // The handler is removed before disposal so no message reaches this host
                // afterwards, and the property is then cleared so a second Dispose returns early.
                midiSignalDest.DetectedMessage -= OnDetectedMessage;
                midiSignalDest.Dispose();
                MidiSignalDest = null;
            }
            finally
            {
                // The finally block runs base disposal on every path, including the early returns.
                base.Dispose(disposing);
            }
        }
    }
}
