/*
 * Allocates streaming resources for the Dante PCM protocol. For an origin stream it returns false
 * for the CRestore and CStore signals, and for O1 to O4 it assigns slot 0 and returns true. Any
 * other signal throws ArgumentOutOfRangeException. Through streams always return false. The class
 * is a shared MEF part, exported both as IAllocatesStreamingResources and as itself.
 */
namespace PRIRORA.DanteRouting
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streams;
    using PRIRORA.DanteRouting;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IAllocatesStreamingResources))]
    [Export]
    sealed class StubConverter : IAllocatesStreamingResources
    {
        const short AudioPCMSlot = 0;

        readonly PRIRORA.TempestDante.CommunicationsProtocol dantePcmProtocol;

        [ImportingConstructor]
        public StubConverter(
            PRIRORA.TempestDante.CommunicationsProtocol dantePcmProtocol,
            DanteIORegistry dantePcmRegistry,
            DanteAudioSlotAssignmentRegistry danteAudioSlotAssignmentRegistry)
        {
            this.dantePcmProtocol = dantePcmProtocol;
        }

        /// <summary>
        /// Explicit interface implementation, so Protocol is reachable only through an
        /// IAllocatesStreamingResources reference.
        /// </summary>
        CommunicationsProtocol IAllocatesStreamingResources.Protocol => dantePcmProtocol;

        bool IAllocatesStreamingResources.AllocateForOriginStream(StreamingResourceSpecification streamingResourceSpec, Address consumer)
        {
            switch (streamingResourceSpec.Signal)
            {
                case Signals.CRestore:
                case Signals.CStore:
                    return false;
                case Signals.O1:
                case Signals.O2:
                case Signals.O3:
                case Signals.O4:
                    // Every accepted audio signal gets the same slot, 0, which is written into the
                    // specification object passed in.
                    streamingResourceSpec.Slot = AudioPCMSlot;
                    return true;
            }
            throw new ArgumentOutOfRangeException();
        }

        bool IAllocatesStreamingResources.AllocateForThroughStream(StreamingResourceSpecification streamingResourceSpec, IStreamsOut producer)
        {
            return false;
        }
    }
} // namespace DanteRouting;
