/*
 * Wraps a MIDI signal destination for one port as an input action host. The constructor creates a
 * MidiSignalDest and subscribes to its DetectedMessage event, and each detected message is handed
 * to the inherited ProcessActivity. Only MidiInputActionEventArgs settings are accepted, the host
 * reports itself as routable, and ConnectDatabase exposes the destination. Dispose unsubscribes,
 * releases and clears the destination, then always runs the base disposal.
 */
#region Using Directives

using System.Xml.Serialization;

using PRIRORA.MidiIO;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;

#endregion Using Directives

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// This portal facilitates the issuance of Midi events.
    /// </summary>
    internal sealed class MidiInputPortControl : InputActionHost
    {
        #region Attributes

        #region Private Attributes
        private MidiSignalDest midiSignalDest;
        #endregion Private Attributes

        #endregion Attributes

        #region Constructor

        public MidiInputPortControl(
            int portNumber,
            InputAction.FireHandler issueInputActionHandler)
            : base(issueInputActionHandler)
        {
            // The destination gets one more than the given port number, so port 0 opens
            // destination 1.
            this.MidiSignalDest = new MidiSignalDest(portNumber + 1);

            this.MidiSignalDest.DetectedMessage += this.HandleMidiInput;
        }

        #endregion Constructor

        #region Properties

        public override bool IsRoutable { get { return true; } }

        private MidiSignalDest MidiSignalDest
        {
            get { return this.midiSignalDest; }
            set { this.midiSignalDest = value; }
        }

        internal override PRIRORA.RoutingEngine.IO.ITriggerSignalDest ConnectDatabase
        {
            get { return this.MidiSignalDest; }
        }

        #endregion Properties

        #region Public Methods

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            // Null and any other settings type yield false.
            return actionSettings is MidiInputActionEventArgs;
        }
        #endregion Public Methods

        #region Event Handling

        private void HandleMidiInput(object sender, MidiInputEventArgs args)
        {
            this.ProcessActivity(args);
        }

        #endregion Event Handling

        #region IDispose Implementation

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                    return;

                if (this.MidiSignalDest != null)
                {
                    // The handler is removed before the destination is disposed, so the
                    // destination no longer holds a reference to this host's handler.
                    this.MidiSignalDest.DetectedMessage -=
                        this.HandleMidiInput;

                    this.MidiSignalDest.Dispose();
                    // With the field null, a repeated Dispose skips this block and ConnectDatabase
                    // returns null.
                    this.MidiSignalDest = null;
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
