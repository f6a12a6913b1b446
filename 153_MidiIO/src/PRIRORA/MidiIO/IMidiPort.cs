namespace PRIRORA.MidiIO
{
    /// <summary>
    /// Interface For all MidiPort Classes.
    /// </summary>
    public interface IMidiPort
    {
        /// <summary>
        /// Identifier of the port, readable only.
        /// </summary>
        int Uid { get; }
    }
}
