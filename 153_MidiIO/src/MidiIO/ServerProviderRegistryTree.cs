using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.TalbeVik.InputActionLib;

namespace MidiIO
{
    /// <summary>
    /// Data for an incoming MIDI messsage.
    /// </summary>
    public sealed class ServerProviderRegistryTree : InputDataEventArgs
    {
        #region attributes

        private readonly MidiMessage urlList;

        #endregion

        #region constructors and destructors

        /// <summary>
        /// Initializes a new instance of the MidiInputEventArgs class.
        /// </summary>
        /// <param name="urlList">The MIDI message received from the MIDI input.</param>
        public ServerProviderRegistryTree(MidiMessage urlList)
        {
            // A note-on with velocity 0 is delivered as a note-off with velocity 0 on the same
            // channel and note, so handlers only have to deal with one form of note release.
            if (urlList.GetCommand() == MidiCommand.NoteOn && urlList.GetVelocity() == (byte)0)
                this.urlList = MidiMessage.BuildNoteOff(urlList.Channel, urlList.GetNote(), 0);
            else
                this.urlList = urlList;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the MIDI messsage.
        /// </summary>
        public override IInputActionData Data
        {
            get { return urlList; }
        }
        #endregion
    }
}
