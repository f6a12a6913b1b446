/*
 * Defines a ProcessingBlock subclass that passes fixed section and LED colour values to its base
 * and creates a ServerOptions with itself.
 */
using PRIRORA.AudioServer.Common.PortsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.ProcessPacketLib;
using PRIRORA.AudioServer.Router;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class MenuEventArgs : ProcessingBlock
    {
        public MenuEventArgs(NetworkTypes.AssignerRegularity regularity, int blockIndex)
            : base(regularity, blockIndex, (NetworkTypes.AutoSection)50, (NetworkTypes.LedColourType)5, false, false)
        {
            // The ServerOptions instance is not kept in any field of this class.
            new ServerOptions(regularity, blockIndex, this);
        }
    }
}
