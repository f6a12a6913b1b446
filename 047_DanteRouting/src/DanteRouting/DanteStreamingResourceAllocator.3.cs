/*
 * Allocates streaming resources for Dante origin streams according to signal type, and declines
 * every through stream.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante;
using PRIRORA.SolraLor;
using System;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IAllocatesStreamingResources))]
    [Export]
    internal sealed class DanteStreamingResourceAllocator : IAllocatesStreamingResources
    {
        private const short DefaultSlot = 0;
        private readonly DanteCommunicationsProtocol protocol;
        [ImportingConstructor]
        public DanteStreamingResourceAllocator(DanteCommunicationsProtocol protocol)
        {
            this.protocol = protocol;
        }

        CommunicationsProtocol IAllocatesStreamingResources.Protocol => protocol;

        bool IAllocatesStreamingResources.
            AllocateForOriginStream(StreamingResourceSpecification specification, Address origin)
        {
            // Midi and Chain are refused with false. Bframe, Gpio, Mic and Rtop get slot 0 written
            // into the specification and succeed. Any other signal value throws
            // ArgumentOutOfRangeException, so each newly added signal needs a case here.
            switch (specification.Signal)
            {
                case Signals.Midi:
                case Signals.Chain:
                    return false;

                case Signals.Bframe:
                case Signals.Gpio:
                case Signals.Mic:
                case Signals.Rtop:
                    specification.Slot = DefaultSlot;
                    return true;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Through streams are never allocated here, whatever the specification.
        /// </summary>
        bool IAllocatesStreamingResources.
                AllocateForThroughStream(StreamingResourceSpecification specification, IStreamsOut streamsOut) =>
            false;
    }
}
