/*
 * Wraps one MIDI output device in an output action host. The constructor opens it,
 * ApplyActionToOutput hands each MIDI output settings object to it whole, and Dispose releases it.
 * The host accepts only MidiOutputActionEventArgs and reports itself routable.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    /// <summary>
    /// MIDI output host that writes output actions to its MidiSelriFen.
    /// </summary>
    internal sealed class TemplateTreeDatabaseEditor : OutputActionHost
    {
        private MidiSelriFen variableHandle;

        public TemplateTreeDatabaseEditor(int outputID)
        {
            // The device index is outputID plus one, so outputID 4 opens 5.
            MidiSelriFen = new MidiSelriFen(outputID + 1);
        }

        public override bool IsRoutable
        {
            get
            {
                return true;
            }
        }

        private MidiSelriFen MidiSelriFen
        {
            get
            {
                return variableHandle;
            }
            set
            {
                variableHandle = value;
            }
        }

        internal override ITriggerSelriFen ExtractBuilder
        {
            get
            {
                return this.MidiSelriFen;
            }
        }

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            // Casts to the one settings type that ProcessesSettings accepts. Unlike the GPI host,
            // this host passes on the whole arguments object rather than just a Message.
            MidiOutputActionEventArgs j = actionSettings as MidiOutputActionEventArgs;
            MidiSelriFen k = this.MidiSelriFen;
            // Once Dispose has cleared the property, later actions are ignored.
            if(k == null)
                return;
            k.GenerateOutput(j);
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            return actionSettings is MidiOutputActionEventArgs;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if(!disposing)
                    return;
                MidiSelriFen j = MidiSelriFen;
                if(j == null)
                    return;
                // There is no event subscription to undo. Clearing the property makes repeated
                // Dispose calls return early, while base.Dispose still runs through finally.
                j.Dispose();
                MidiSelriFen = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
