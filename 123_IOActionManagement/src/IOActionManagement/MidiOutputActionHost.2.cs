/*
 * Drives a MIDI output port from output actions. The constructor opens a MidiSelriFen for the
 * port, ApplyActionToOutput passes the whole MIDI settings object to its GenerateOutput, and
 * Dispose releases it. The host is routable, accepts only MidiOutputActionEventArgs settings and
 * exposes the MidiSelriFen through IncreasePlugin.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;

namespace IOActionManagement
{
    internal sealed class MidiOutputActionHost : OutputActionHost
    {
        public MidiOutputActionHost(int portIndex) : base()
        {
            // Passes portIndex + 1, so port index 0 becomes 1.
            MidiSelriFen = new MidiSelriFen(portIndex + 1);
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
                return midiSelriFen;
            }
            set
            {
                midiSelriFen = value;
            }
        }

        internal override ITriggerSelriFen IncreasePlugin
        {
            get
            {
                return MidiSelriFen;
            }
        }

        /// <summary>
        /// Passes the whole settings object, where the GPI host passes only its Message; the
        /// as-cast yields null for any other settings type, and after disposal the call does
        /// nothing.
        /// </summary>
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            var midiSettings = actionSettings as MidiOutputActionEventArgs;
            var selriFen = MidiSelriFen;

            if (selriFen != null)
            {
                selriFen.GenerateOutput(midiSettings);
            }
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            return actionSettings is MidiOutputActionEventArgs;
        }

        /// <summary>
        /// Clears the field after disposing it so a repeat call does nothing and later outputs are
        /// dropped; base.Dispose still runs in finally.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }
                var selriFen = MidiSelriFen;
                if (selriFen != null)
                {
                    selriFen.Dispose();
                    MidiSelriFen = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private MidiSelriFen midiSelriFen;
    }
}
