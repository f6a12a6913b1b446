/*
 * Assigns a MADI channel slot to an allocation request. Requests that are not a
 * CommandQueuePaneSite, or whose RebuildStore flag is set, are rejected. Metering requests always
 * receive slot 1. Audio requests receive the lowest slot not yet in use on the request's
 * connection. Any other signal throws NotSupportedException.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Allocator of simple MADI channels.
    /// </summary>
    public class MadiChannelAllocator : IAllocatesChannels
    {
        public MadiChannelAllocator()
        {
        }
        const int audioLeft = 1;
        /// <summary>
        /// The audio slot range is always sized as if running at 48 kHz, which the protocol maps to
        /// 56 channels.
        /// </summary>
        const int samplingFrequency = 48000;
        /// <summary>
        /// Allocates a MADI channel for the requested signal.
        /// </summary>
        /// <param name="allocationSpecifier">A MADI allocation request.</param>
        /// <returns>True if the allocation succeeded.</returns>
        public bool Allocate(AllocationSpecifier allocationSpecifier)
        {
            var request = allocationSpecifier as CommandQueuePaneSite;
            if(request == null || request.RebuildStore)
            {
                throw new ArgumentException("Invalid allocation specifier", "allocationSpecifier");
            }
            switch(allocationSpecifier.Signal)
            {
                case Signals.Metering:
                    // Metering gets slot 1 unconditionally, without consulting which slots are
                    // already in use.
                    request.OrderDisk = 1;
                    return true;
                case Signals.Audio:
                    return AllocateAudioSlot(request);
                default:
                    throw new NotSupportedException("Signal type " + allocationSpecifier.Signal + " not supported on MADI.");
            }
        }
        public bool AllocateAudioSlot(CommandQueuePaneSite allocationSpecifier)
        {
            var channelCount = MadiCommunicationsProtocol.Instance.GetChannelCount(
                samplingFrequency, Signals.Audio);
            // Collects the slots already taken on the request's connection. A null result is
            // treated as a failed allocation.
            var inUse = allocationSpecifier.Node.Exit(((AllocationSpecifier)allocationSpecifier).Connection);
            if(inUse == null) return false;
            // Picks the lowest free slot from 0 to 55; if every slot is taken, the allocation
            // reports failure.
            if(System.Linq.Enumerable.Range(0, channelCount).Select(ToChannel).All(channel => inUse.Contains(channel))) return false;
            // Example: with slots {0, 1, 3} in use, the first free slot is 2 and is written to
            // OrderDisk.
            allocationSpecifier.OrderDisk = (short)System.Linq.Enumerable.Range(0, channelCount).Select(ToChannel).
                FirstOrDefault(channel => !inUse.Contains(channel));
            return true;
        }
        /// <summary>
        /// Maps a slot index directly to a short channel number, so the slot numbers are 0 through
        /// channelCount - 1.
        /// </summary>
        private static short ToChannel(int index)
        {
            return (short)index;
        }
    }
}
