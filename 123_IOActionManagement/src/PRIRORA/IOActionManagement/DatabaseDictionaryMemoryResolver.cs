using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Provides MIDI messages from sources of supported types.
    /// </summary>
    internal sealed class DatabaseDictionaryMemoryResolver : OutputActionHost
    {
        #region Constructors

        /// <summary>
        /// Output host that sends MIDI through a selrifen numbered from one, so index 0 maps
        /// to source 1.
        /// </summary>
        public DatabaseDictionaryMemoryResolver(int index)
        {
            MidiSelriFen = new MidiSelriFen(index + 1);
        }

        #endregion

        #region Properties

        public override bool IsRoutable
        {
            get { return true; }
        }

        private MidiSelriFen MidiSelriFen { get; set; }

        internal override ITriggerSelriFen RebuildControl
        {
            get { return MidiSelriFen; }
        }

        #endregion

        #region Methods

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            // A null selrifen after disposal turns output into a no-op.
            var midiSettings = actionSettings as MidiOutputActionEventArgs;
            var selriFen   = MidiSelriFen;
            if (selriFen != null)
                selriFen.GenerateOutput(midiSettings);
        }

        /// <summary>
        /// Accepts only MIDI output settings.
        /// </summary>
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

                // The source is nulled after disposal so repeated Dispose calls and later output
                // calls skip it.
                var selriFen = MidiSelriFen;
                if (selriFen != null)
                {
                    selriFen.Dispose();
                    MidiSelriFen = null;
                }
            }
            finally
            {
                // The base disposal always runs, even when the source teardown throws.
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
