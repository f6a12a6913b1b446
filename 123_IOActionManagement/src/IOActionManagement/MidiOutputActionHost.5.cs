/*
 * Output host for MIDI settings that owns a MidiSelriFen for its port and passes each accepted
 * settings object whole to its GenerateOutput. It accepts only MidiOutputActionEventArgs, is
 * routable and exposes the MidiSelriFen as ResolvePartition. Dispose disposes it through
 * FixedConfigurationIO and clears the field.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik;

namespace IOActionManagement
{
    internal sealed class MidiOutputActionHost : OutputActionHost
    {
        private MidiSelriFen midiSelriFen;

        /// <summary>
        /// Passes portIndex + 1, so port index 0 becomes 1.
        /// </summary>
        public MidiOutputActionHost(int portIndex) => this.MidiSelriFen = new MidiSelriFen(portIndex + 1);

        public override bool IsRoutable => true;

        private MidiSelriFen MidiSelriFen
        {
            get => this.midiSelriFen;
            set => this.midiSelriFen = value;
        }

        internal override ITriggerSelriFen ResolvePartition => (ITriggerSelriFen)this.MidiSelriFen;

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            MidiOutputActionEventArgs outputActionEventArgs = actionSettings as MidiOutputActionEventArgs;
            MidiSelriFen selriFen = this.MidiSelriFen;
            // After Dispose the field is null, so later actions are dropped here instead of
            // reaching a disposed output.
            if (selriFen == null)
                return;
            selriFen.GenerateOutput(outputActionEventArgs);
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings) => actionSettings is MidiOutputActionEventArgs;

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                    return;
                MidiSelriFen selriFen = this.MidiSelriFen;
                if (selriFen != null)
                {
                    ((FixedConfigurationIO)selriFen).Dispose();
                    this.MidiSelriFen = (MidiSelriFen)null;
                }
            }
            finally
            {
                // Runs even when disposing is false or the cleanup throws.
                base.Dispose(disposing);
            }
        }
    }
}
