/*
 * Hosts one MIDI output. The constructor creates a MidiSelriFen numbered one above the index and
 * exposes it as Source for routing. ApplyActionToOutput hands the settings, cast to
 * MidiOutputActionEventArgs, to its GenerateOutput. Only MIDI output settings are accepted by
 * ProcessesSettings. Dispose disposes the MidiSelriFen and clears it, with no event subscription
 * to undo.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace IOActionManagement
{
    /// <summary>
    /// Sends output actions through a MIDI selrifen.
    /// </summary>
    internal sealed class MidiOutputActionHost : OutputActionHost
    {
        private MidiSelriFen _midiSelriFen;
        public MidiOutputActionHost(int index) : base()
        {
            // Index 0 yields MidiSelriFen 1.
            MidiSelriFen = new MidiSelriFen(index + 1);
        }

        public override bool IsRoutable
        {
            get { return true; }
        }

        private MidiSelriFen MidiSelriFen
        {
            get { return _midiSelriFen; }
            set { _midiSelriFen = value; }
        }

        internal override ITriggerSelriFen Source
        {
            get { return MidiSelriFen; }
        }

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            MidiOutputActionEventArgs midiActionSettings = actionSettings as MidiOutputActionEventArgs;
            // Reading the property once into a local means the null check and the call use the
            // same reference even if Dispose clears the property in between.
            MidiSelriFen midiSelriFen = MidiSelriFen;
            // After Dispose the property is null, so output is skipped.
            if (midiSelriFen != null)
                midiSelriFen.GenerateOutput(midiActionSettings);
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
                    return;
                MidiSelriFen midiSelriFen = MidiSelriFen;
                if (midiSelriFen == null)
                    return;
                midiSelriFen.Dispose();
                // Clearing the property makes a second Dispose return early and makes later
                // ApplyActionToOutput calls produce no output.
                MidiSelriFen = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
