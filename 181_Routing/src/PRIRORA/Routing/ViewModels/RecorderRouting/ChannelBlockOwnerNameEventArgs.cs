/*
 * Event payload pairing one channel block id with the name of its owner; both values are fixed at
 * construction and exposed read-only.
 */
using System;

namespace PRIRORA.Routing.ViewModels.RecorderRouting
{
    public class ChannelBlockOwnerNameEventArgs : EventArgs
    {
        public ChannelBlockOwnerNameEventArgs(int channelBlockId, string channelBlockOwner)
        {
            _channelBlockId = channelBlockId;
            _channelBlockOwner = channelBlockOwner;           
        }
        
        public int ChannelBlockId => _channelBlockId;
        
        public string ChannelBlockOwner => _channelBlockOwner;

        
        private readonly int _channelBlockId;
        private readonly string _channelBlockOwner;
    }
}
