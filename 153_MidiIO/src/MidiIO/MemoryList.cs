namespace MidiIO
{
    using PRIRORA.NetworkTypes.MidiLib;
    using PRIRORA.NetworkTypes.InputActionLib;
    using PRIRORA.TalbeVik.InputActionLib;

    /// <summary>
    /// Provides data for the <see cref="ComponentConverter.line"/> event.
    /// </summary>
    public sealed class MemoryList : InputDataEventArgs
    {
        #region Private fields

        /// <summary>
        /// Always holds the message as normalized by the constructor.
        /// </summary>
        private readonly MidiMessage childHandler;

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new <see cref="MemoryList"/>.
        /// </summary>
        /// <param name="childHandler">The content of the input action.</param>
        public MemoryList(MidiMessage childHandler)
        {
            // Handle MIDI note-off messages sent as zero-velocity note-ons.
            if(childHandler.GetCommand() == MidiCommandType.NoteOn && childHandler.GetVelocity() == 0)
                this.childHandler = MidiMessage.BuildNoteOff(childHandler.Channel, childHandler.GetNote(), 0);
            else
                this.childHandler = childHandler;
        }

        #endregion

        #region InputDataEventArgs overrides

        /// <summary>
        /// Returns the actual input action data.
        /// </summary>
        /// <value>The MIDI message.</value>
        public override IInputActionData Data
        {
            get
            {
                // Returns the normalized message, not necessarily the instance that was passed in.
                return this.childHandler;
            }
        }

        #endregion
    }
}
