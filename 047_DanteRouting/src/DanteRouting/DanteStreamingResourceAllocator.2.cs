using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// One shared MEF instance, exported both under its own type and as the streaming-resource
    /// allocator for the Dante protocol.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(IAllocatesStreamingResources))]
    internal sealed class DanteStreamingResourceAllocator : IAllocatesStreamingResources
    {
        private const short DefaultSlot = 0;

        CommunicationsProtocol IAllocatesStreamingResources.Protocol
        {
            get
            {
                return DanteCommunicationsProtocol.Instance;
            }
        }

        /// <summary>
        /// RENSAVIA50 and EBU audio are refused (false) so that another allocator can handle them. The
        /// listed network signals always get slot 0. Any other signal throws, so a new signal value
        /// must be added here.
        /// </summary>
        bool IAllocatesStreamingResources.AllocateForOriginStream(StreamingResourceSpecification specification, Address address)
        {
            switch (specification.Signal)
            {
                case Signals.AudioRensavia50:
                case Signals.AudioEbu:
                    return false;
                case Signals.Rensavia67:
                case Signals.AudioRedundantRensavia50:
                case Signals.IsolatedAudioRensavia50:
                case Signals.AeDanteNetworkProxy:
                    specification.Slot = DefaultSlot;
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Through streams are never allocated by this protocol.
        /// </summary>
        bool IAllocatesStreamingResources.AllocateForThroughStream(StreamingResourceSpecification specification, IStreamsOut streamsOut)
        {
            return false;
        }
    }
}
