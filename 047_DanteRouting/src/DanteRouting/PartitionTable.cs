/*
 * Answers streaming-resource requests for the Dante protocol. Origin streams carrying one of the
 * four media signals get slot 0, unicast and multicast origin streams are declined, and every
 * through stream is declined.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.DanteRouting
{
    [Export(typeof (IAllocatesStreamingResources))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class PartitionTable : IAllocatesStreamingResources
    {
        /// <summary>
        /// Slot written into the specification of every media origin stream.
        /// </summary>
        const short DefaultSlot = 0;

        readonly PRIRORA.TempestDante.CommunicationsProtocol protocol;
        [ImportingConstructor]
        public PartitionTable(PRIRORA.TempestDante.CommunicationsProtocol protocol,
                              DanteIORegistry ioRegistry,
                              DanteAudioSlotAssignmentRegistry slotAssignmentRegistry)
        {
            this.protocol = protocol;
        }

        #region IAllocatesStreamingResources Members

        /// <summary>
        /// Exposes the Dante protocol object through the interface's protocol type.
        /// </summary>
        PRIRORA.SolraLor.CommunicationsProtocol IAllocatesStreamingResources.Protocol
        {
            get { return this.protocol; }
        }

        bool IAllocatesStreamingResources.AllocateForOriginStream(StreamingResourceSpecification specification,
                                                                  Address address)
        {
            // Returning false declines the allocation; for the media signals the specification is
            // changed in place before true is returned. A signal outside these six values throws
            // ArgumentOutOfRangeException.
            switch (specification.Signal)
            {
                case Signals.Unicast:
                case Signals.Multicast:
                    return false;
                case Signals.AnyMedia:
                case Signals.AudioMixer:
                case Signals.AudioMaster:
                case Signals.AudioMonitor:
                    specification.Slot = DefaultSlot;
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        bool IAllocatesStreamingResources.AllocateForThroughStream(StreamingResourceSpecification specification,
                                                                   IStreamsOut streamsOut)
        {
            return false;
        }

        #endregion
    }
}
