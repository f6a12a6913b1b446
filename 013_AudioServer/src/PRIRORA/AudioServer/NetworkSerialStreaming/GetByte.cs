namespace PRIRORA.AudioServer.NetworkSerialStreaming
{
    /// <summary>
    /// Reads the byte at an index of the received data, counted from the start of the packet
    /// being checked or processed.
    /// </summary>
    public delegate byte GetByte(int index);
}
