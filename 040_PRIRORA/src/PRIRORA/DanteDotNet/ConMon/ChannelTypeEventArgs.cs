using System;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.ConMon
{
    public class ChannelTypeEventArgs : EventArgs
    {
        public ChannelTypeEventArgs(ChannelType channelType)
        {
            ChannelType = channelType;
        }

        public ChannelType ChannelType { get; }
    }
}
