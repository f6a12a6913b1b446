namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Holds information on DataMessage Packet types for emulated packets.
    /// </summary>
    enum PacketType { Command, Broadcast }
}
