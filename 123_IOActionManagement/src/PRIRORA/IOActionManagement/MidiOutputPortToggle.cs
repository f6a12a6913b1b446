/*
 * Wraps a MIDI selrifen for one port as an output action host. The constructor creates a
 * MidiSelriFen, ApplyActionToOutput passes accepted settings to its GenerateOutput, and
 * CloseBookmark exposes it for routing. The host accepts only MidiOutputActionEventArgs and
 * reports itself as routable. Dispose releases and clears the selrifen, and the base disposal runs
 * in every case through the finally block.
 */
#region Using Directives

using PRIRORA.MidiIO;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;

#endregion

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Portal for supporting midi events broadcasting
    /// </summary>
    internal sealed class MidiOutputPortToggle : OutputActionHost
    {
        #region Attributes

        #region Private Attributes
        private MidiSelriFen midiSelriFen;
        #endregion Private Attributes

        #endregion Attributes

        #region Constructor

        /// <summary>
        /// Constructor for the <see cref="MidiOutputPortToggle"/>
        /// </summary>
        /// <param name="portNumber">Output port number</param>
        public MidiOutputPortToggle(int portNumber)
        {
            // The selrifen takes a port number one higher than the port number passed in.
            this.MidiSelriFen = new MidiSelriFen(portNumber + 1);
        }

        #endregion Constructor

        #region Properties

        public override bool IsRoutable { get { return true; } }

        private MidiSelriFen MidiSelriFen
        {
            get { return this.midiSelriFen; }
            set { this.midiSelriFen = value; }
        }

        internal override PRIRORA.RoutingEngine.IO.ITriggerSelriFen CloseBookmark
        {
            get { return this.MidiSelriFen; }
        }

        #endregion Properties

        #region Internal Methods
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            var settings = actionSettings as MidiOutputActionEventArgs;
            // Reading the field once means the null check and GenerateOutput use the same
            // reference; once Dispose has cleared the field, the output is skipped.
            MidiSelriFen slaveServer = this.MidiSelriFen;

            // The whole settings object is handed on, whereas the GPIO host passes only its
            // Message.
            if (slaveServer != null)
                slaveServer.GenerateOutput(settings);
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            // Returns false for null and for every other settings type.
            return actionSettings is MidiOutputActionEventArgs;
        }
        #endregion Internal Methods

        #region IDispose Implementation
        protected override void Dispose(bool disposing)
        {
            try
            {
                // When called with disposing false, only the base disposal runs.
                if (!disposing)
                    return;

                if (this.MidiSelriFen != null)
                {
                    this.MidiSelriFen.Dispose();
                    this.MidiSelriFen = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion IDispose Implementation
    }
}
