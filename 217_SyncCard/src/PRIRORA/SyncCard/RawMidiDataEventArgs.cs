using PRIRORA.NetworkTypes.MidiLib;

namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Arguments for an incoming raw Midi message event
    /// </summary>
    public class RawMidiDataEventArgs
    {
        #region Private members

        private readonly MidiMessage midiMessage;

        #endregion

        #region Constructors

        /// <summary>
        ///     Construct a new RawMidiDataEventArgs with the specified data
        /// </summary>
        /// <param name="data">
        ///     Raw Midi data received from the Sync Card
        /// </param>
        public RawMidiDataEventArgs(byte[] data)
        {
            // The raw bytes are parsed once at construction; Message returns the parsed result.
            midiMessage = MidiMessage.BuildFromRawBytes(data);
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Returns the Midi message that this event describes
        /// </summary>
        public MidiMessage Message => midiMessage;

        #endregion
    }
}
