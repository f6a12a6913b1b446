/*
 * Event payload carrying an array of channel block ids.
 */
using System;

namespace PRIRORA.Routing.ViewModels.RecorderRouting
{
    public class ChannelBlockIdArrayEventArgs : EventArgs
    {
        public ChannelBlockIdArrayEventArgs(int[] channelBlockIds)
        {
            _channelBlockIds = channelBlockIds;
        }

        /// <summary>
        /// Hands out the constructor's array itself, not a copy.
        /// </summary>
        public int[] ChannelBlockIds => _channelBlockIds;

        private readonly int[] _channelBlockIds;
    }
}
