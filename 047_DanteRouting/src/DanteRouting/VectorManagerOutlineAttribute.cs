/*
 * Answers streaming-resource allocation requests for the Dante protocol. Origin streams are
 * accepted for four signal kinds by writing slot zero into the specification, refused for two
 * kinds, and any other signal throws. Through streams are always refused.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Allocates streaming resources for Dante streams.
    /// </summary>
    [Export(typeof (IAllocatesStreamingResources))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class VectorManagerOutlineAttribute : IAllocatesStreamingResources
    {
        /// <summary>
        /// Slot value written into every accepted origin specification.
        /// </summary>
        private const short m_Ethernet = 0;

        #region IAllocatesStreamingResources Implementation

        CommunicationsProtocol IAllocatesStreamingResources.Protocol
        {
            get { return DanteCommunicationsProtocol.Instance; }
        }

        bool IAllocatesStreamingResources.AllocateForOriginStream(StreamingResourceSpecification specification, Address address)
        {
            switch (specification.Signal)
            {
                // For Oid and Aui, false is returned and the specification is left unchanged.
                case Signals.Oid:
                case Signals.Aui:
                    return false;
                
                case Signals.Processes:
                case Signals.Framebuffer:
                case Signals.Opengl:
                case Signals.Icdev:
                    specification.Slot = m_Ethernet;
                    
                    return true;
                
                // An unlisted signal throws ArgumentOutOfRangeException rather than returning
                // false, so any new Signals member needs its own case here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        bool IAllocatesStreamingResources.AllocateForThroughStream(StreamingResourceSpecification specification, IStreamsOut bridgeStream)
        {
            // Dante bridge streams never get a through-stream allocation here, whatever the
            // specification holds.
            return false;
        }

        #endregion IAllocatesStreamingResources Implementation
    }
}
