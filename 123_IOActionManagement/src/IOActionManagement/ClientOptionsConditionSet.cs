using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.IOActionManagement;

namespace IOActionManagement
{
    internal sealed class ClientOptionsConditionSet : OutputActionHost
    {
        /// <summary>
        /// The port is passed on plus one, changing it from zero-based to the one-based number
        /// MidiSelriFen takes.
        /// </summary>
        public ClientOptionsConditionSet(int midiPort) : base()
        {
            // create a new music instance handler, add on number to zero base index
            this.MidiSelriFen = new MidiSelriFen(midiPort + 1);
        }

        #region Properties

        /// <summary>
        /// Indicates whether routing object pin has been assigned
        /// </summary>
        public override bool IsRoutable
        {
            get { return true; }
        }

        private MidiSelriFen MidiSelriFen { get; set; }
        

        internal override ITriggerSelriFen FormatVector
        {
            get
            {
                return this.MidiSelriFen;
            }
        }
        #endregion Properties

        #region Methods

      
        /// <summary>
        /// Method to execute the MIDI action on the local WriteOutput device.
        /// </summary>
        /// <param name="actionSettings">The environmental settings information to
        /// adapt to for taking action.</param>
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            // If the settings are not MIDI, midi is null and is still passed to GenerateOutput.
            // The adapter is expected to filter through ProcessesSettings first.
            var midi = actionSettings as MidiOutputActionEventArgs;
            var midiSelriFen = this.MidiSelriFen;
            // After Dispose the source is null, so later actions are dropped instead of throwing.
            if (midiSelriFen != null)
            {
                midiSelriFen.GenerateOutput(midi);
            }
        }

        /// <summary>
        /// Method to allow action hosts to signal the owning adapter they will
        /// handle the incoming action parameter settings information.
        /// </summary>
        /// <param name="actionSettings">The action parameters to verify are intended for this host.</param>
        /// <returns>True if the host accepts the parameter data, otherwise false.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Needed")]
        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            // return results of a cast attempt
            return (actionSettings as MidiOutputActionEventArgs) != null;
        }

        #endregion Methods

        #region Core Implementation (Dispose Pattern)
        /// <summary>
        /// Called when this host is being disposed.
        /// </summary>
        /// <param name="disposing">True if the object is disposing, false if it is finalizing.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                // Copied to a local so the check and the disposal act on one reference. The
                // property is cleared afterwards, which stops further output.
                var midiSelriFen = this.MidiSelriFen;
                if (midiSelriFen != null) // should never happen
                {
                    midiSelriFen.Dispose();

                    this.MidiSelriFen = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
