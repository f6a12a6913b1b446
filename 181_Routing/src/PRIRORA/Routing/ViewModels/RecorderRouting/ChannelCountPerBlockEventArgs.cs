/*
 * Event payload carrying a single channel count per block, set once in the constructor and
 * readable through one property.
 */
using System;

namespace PRIRORA.Routing.ViewModels.RecorderRouting
{
    public class ChannelCountPerBlockEventArgs : EventArgs
    {
        public ChannelCountPerBlockEventArgs(int channelCountPerBlock)
        {
            _channelCountPerBlock = channelCountPerBlock;
        }

        public int ChannelCountPerBlock => _channelCountPerBlock;

        private readonly int _channelCountPerBlock;
    }
}
