using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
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
        /// Every origin stream this allocator accepts shares slot zero.
        /// </summary>
        private const short DefaultSlot = 0;

        #region Implementation of IAllocatesStreamingResources

        CommunicationsProtocol IAllocatesStreamingResources.Protocol => DanteCommunicationsProtocol.Instance;

        bool IAllocatesStreamingResources.AllocateForOriginStream(StreamingResourceSpecification specification, Address address)
        {
            // Event and unspecified control signals are declined so another allocator can take
            // them.
            switch (specification.Signal)
            {
                case Signals.Event:
                case Signals.UnspecifiedControl:
                    return false;

                case Signals.Audio:
                case Signals.Triggers:
                case Signals.DisplayControl:
                case Signals.Kvm:
                    specification.Slot = DefaultSlot;
                    return true;
            }

            // Any signal value not listed above is treated as invalid rather than declined.
            throw new ArgumentOutOfRangeException();
        }

        bool IAllocatesStreamingResources.AllocateForThroughStream(StreamingResourceSpecification specification, IStreamsOut streamsOut)
        {
            // Through streams are never allocated by this allocator.
            return false;
        }

        #endregion
    }
}
