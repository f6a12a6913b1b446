/*
 * Connects a MIDI signal source to the input action host. The constructor creates a MidiSignalDest
 * for the port and subscribes to its message event, and each detected message is passed to the
 * base class's ProcessActivity. The host is routable, accepts only MidiInputActionEventArgs and
 * exposes the source as its copy connection.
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
        private MidiSignalDest midiSignalDest;

        // Constructors

        public MidiInputActionHost(int portIndex, InputAction.FireHandler fireHandler) : base(fireHandler)
        {
            // The port index is passed on shifted by one, so index 0 becomes 1.
            MidiSignalDest = new MidiSignalDest(portIndex + 1);
            MidiSignalDest.DetectedMessage += OnDetectedMessage;
        }

        // Properties

        public override bool IsRoutable => true;

        private MidiSignalDest MidiSignalDest
        {
            get => midiSignalDest;
            set => midiSignalDest = value;
        }

        internal override ITriggerSignalDest CopyConnection => MidiSignalDest;

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is MidiInputActionEventArgs;
        }

        // Private Methods

        private void OnDetectedMessage(object sender, MidiInputEventArgs e)
        {
            ProcessActivity(e);
        }

        // Protected Methods

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                MidiSignalDest obj = MidiSignalDest;

                // Unsubscribing before disposal stops further messages from reaching this host.
                // Clearing the field makes CopyConnection return null, and a repeated Dispose then
                // skips this block.
                if (obj != null)
                {
                    obj.DetectedMessage -= OnDetectedMessage;
                    obj.Dispose();

                    MidiSignalDest = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
