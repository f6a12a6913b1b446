/*
 * Streaming resource allocator for Dante, registered both under its own type and as
 * IAllocatesStreamingResources. For an origin stream it accepts audio, audio-video, control and
 * data signals by writing a fixed slot into the resource specification. It rejects video and
 * unknown signals, and it refuses every through stream.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    ///     Allocates streaming resources for Dante origin streams. Through streams are never allocated here.
    /// </summary>
    [Export                                   ,Export (typeof (IAllocatesStreamingResources))]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal sealed class DanteStreamingPort : IAllocatesStreamingResources
    {
        #region Constants

        private const short RxSlot = 0;

        #endregion

        #region Fields

        private readonly DanteCommunicationsProtocol m_DanteCommunicationsProtocol;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public DanteStreamingPort (DanteCommunicationsProtocol danteCommunicationsProtocol)
        {
            m_DanteCommunicationsProtocol = danteCommunicationsProtocol;
        }

        #endregion

        #region IAllocatesStreamingResources Methods

        /// <summary>
        /// Explicit interface implementation, reachable only through IAllocatesStreamingResources;
        /// it exposes the imported Dante protocol.
        /// </summary>
        CommunicationsProtocol IAllocatesStreamingResources.Protocol
        {
            get { return m_DanteCommunicationsProtocol; }
        }

        bool IAllocatesStreamingResources.AllocateForOriginStream
            (StreamingResourceSpecification buildResources, Address originAddress)
        {
            // The origin address is not consulted; the outcome depends only on the signal kind.
            switch (buildResources.Signal)
            {
                case Signals.Video:
                case Signals.Unknown:
                    return false;

                case Signals.AudioVideo:
                case Signals.Control:
                case Signals.Audio:
                case Signals.Data:
                    // Every accepted signal kind gets the same slot.
                    buildResources.Slot = RxSlot;
                    return true;

                default:
                    // Reached only for a Signals value outside the listed members.
                    throw new ArgumentOutOfRangeException();
            }
        }

        bool IAllocatesStreamingResources.AllocateForThroughStream(StreamingResourceSpecification buildResources, IStreamsOut exitStream)
        {
            return false;
        }
        #endregion
    }
}
