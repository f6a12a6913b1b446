/*
 * The constructor creates a MidiSelriFen for the port. ApplyActionToOutput hands the whole
 * MidiOutputActionEventArgs to its GenerateOutput, and ProcessesSettings accepts only that type.
 * Dispose releases the MidiSelriFen and clears it, and the base cleanup runs in a finally block.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    /// <summary>
    /// Wraps a MIDI port as a routable selrifen that produces output for applied actions.
    /// </summary>
    internal sealed class MidiOutputActionHost : OutputActionHost
    {
        private MidiSelriFen midiSelriFen;

        // Constructors

        public MidiOutputActionHost(int portIndex) : base()
        {
            // The port index is passed on shifted by one, so index 0 becomes 1.
            MidiSelriFen = new MidiSelriFen(portIndex + 1);
        }

        // Properties

        public override bool IsRoutable => true;

        private MidiSelriFen MidiSelriFen
        {
            get => midiSelriFen;
            set => midiSelriFen = value;
        }

        internal override ITriggerSelriFen JoinView => MidiSelriFen;

        // Protected Methods

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            MidiOutputActionEventArgs midiOutputAction = actionSettings as MidiOutputActionEventArgs;
            // Read into a local once, so the null check and GenerateOutput see the same reference.
            // After Dispose has cleared it, applying an action does nothing.
            MidiSelriFen midi = MidiSelriFen;

            if (midi != null)
            {
                midi.GenerateOutput(midiOutputAction);
            }
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            return actionSettings is MidiOutputActionEventArgs;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                MidiSelriFen obj = MidiSelriFen;

                // Clearing the property after disposal makes JoinView return null and makes a
                // second Dispose skip this block.
                if (obj != null)
                {
                    obj.Dispose();

                    MidiSelriFen = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
