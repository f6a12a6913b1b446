/*
 * Allocates Dante streaming resources for origin streams. Audio, GPIO, video and data signals are
 * accepted and given slot 0, while MIDI and control are declined. Any other signal value throws.
 * Through streams are always declined. One shared instance is exported both under the interface
 * and as its own type.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IAllocatesStreamingResources))]
    [Export]
    internal sealed class StreamingResourceAllocator : IAllocatesStreamingResources
    {
        /// <summary>
        /// Every accepted origin stream gets this same slot.
        /// </summary>
        private const short DefaultSlot = 0;

        #region Implementation of IAllocatesStreamingResources

        CommunicationsProtocol IAllocatesStreamingResources.Protocol => DanteCommunicationsProtocol.Instance;

        bool IAllocatesStreamingResources.AllocateForOriginStream(StreamingResourceSpecification specification, Address address)
        {
            // MIDI and control signals are declined so another allocator can take them.
            switch (specification.Signal)
            {
                case Signals.Midi:
                case Signals.Control:
                    return false;

                case Signals.Audio:
                case Signals.Gpio:
                case Signals.Video:
                case Signals.Data:
                    specification.Slot = DefaultSlot;
                    return true;
            }

            // This is reached only for a signal value outside the six handled cases.
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// The allocator never takes through streams, so another allocator must handle them.
        /// </summary>
        bool IAllocatesStreamingResources.AllocateForThroughStream(StreamingResourceSpecification specification, IStreamsOut streamsOut)
        {
            return false;
        }

        #endregion
    }
}
