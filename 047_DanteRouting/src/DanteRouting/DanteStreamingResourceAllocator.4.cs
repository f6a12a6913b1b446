/*
 * Tells the streaming engine which Dante signals can get resources for origin streams. The
 * management signal and the three Dante audio signal variants succeed with slot 0. None and the
 * reserved Dante audio signal are refused, and any other signal value throws. Through streams are
 * never allocated, and the protocol reported to the engine is the imported TempestDante one.
 */
namespace PRIRORA.DanteRouting
{
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine.Streaming;
    using System;
    using System.ComponentModel.Composition;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IAllocatesStreamingResources))]
    internal sealed class DanteStreamingResourceAllocator : IAllocatesStreamingResources
    {
        /// <summary>
        /// The only slot ever written into a specification by this allocator.
        /// </summary>
        private const short DefaultSlot = 0;

        private readonly PRIRORA.TempestDante.CommunicationsProtocol protocol;

        [ImportingConstructor]
        public DanteStreamingResourceAllocator(PRIRORA.TempestDante.CommunicationsProtocol protocol, DanteIORegistry registry, DanteAudioSlotAssignmentRegistry slotAssignmentRegistry)
        {
            this.protocol = protocol;
        }

        CommunicationsProtocol IAllocatesStreamingResources.Protocol => protocol;
        /// <summary>
        /// A true result means specification.Slot was set to 0; a false result leaves the
        /// specification untouched.
        /// </summary>
        bool IAllocatesStreamingResources.AllocateForOriginStream(StreamingResourceSpecification specification, Address origin)
        {
            switch (specification.Signal)
            {
                case Signals.None:
                case Signals._08_DanteAudio_Reserved:
                {
                    return false;
                }
                case Signals.Mgmt:
                case Signals._01_DanteAudio_2:
                case Signals._02_DanteAudio_4:
                case Signals._03_DanteAudio_8:
                {
                    specification.Slot = DefaultSlot;
                    return true;
                }
                // Reached by any Signals value not listed above, which surfaces as an
                // ArgumentOutOfRangeException to the caller.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Through streams cannot be allocated here, whatever the specification or output.
        /// </summary>
        bool IAllocatesStreamingResources.AllocateForThroughStream(StreamingResourceSpecification specification, IStreamsOut streamsOut)
        {
            return false;
        }
    }

}
