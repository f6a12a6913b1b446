namespace PRIRORA.AudioServer.NetworkSerialStreaming
{
    /// <summary>
    /// Finds the packets in the bytes a NetworkSerialStream received.
    /// </summary>
    public interface IChecksNetworkStreamPacket
    {
        /// <summary>
        /// Checks the numBytes bytes received so far, from the start of a packet: false when they
        /// cannot start a packet; else messageLength is the length of the whole packet at their
        /// start, or numBytesNeeded the bytes still to come before it can be told.
        /// </summary>
        bool CheckPacket(int numBytes, GetByte getByte, out int numBytesNeeded, out int messageLength);
    }
}
