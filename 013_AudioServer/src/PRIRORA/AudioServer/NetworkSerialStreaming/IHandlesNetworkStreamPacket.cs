namespace PRIRORA.AudioServer.NetworkSerialStreaming
{
    /// <summary>
    /// Takes the whole packets a NetworkSerialStream received.
    /// </summary>
    public interface IHandlesNetworkStreamPacket
    {
        void ProcessPacket(int messageLength, GetByte getByte);
    }
}
