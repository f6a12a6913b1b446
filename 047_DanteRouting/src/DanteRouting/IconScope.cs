/*
 * Allocates Dante streaming resources for a signal that starts a stream. Audio, MIDI, multiplexed
 * audio and network-config signals are accepted and given slot 0. Control and media-transport-data
 * signals are refused. Through streams are refused for every input. MEF exports one shared
 * instance under both the interface and its own type, built around the Dante protocol object it
 * reports as its Protocol.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante;

namespace PRIRORA.DanteRouting
{
    [Export(typeof (IAllocatesStreamingResources))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class IconScope : IAllocatesStreamingResources
    {
        #region Instance Values

        /// <summary>
        /// Every accepted signal type is assigned this same slot.
        /// </summary>
        private const short slot = 0;

        private readonly DanteCommunicationsProtocol danteCommunicationsProtocol;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public IconScope(DanteCommunicationsProtocol danteCommunicationsProtocol)
        {
            this.danteCommunicationsProtocol = danteCommunicationsProtocol;
        }

        #endregion

        #region IAllocatesStreamingResources Implementations

        CommunicationsProtocol IAllocatesStreamingResources.Protocol
        {
            get { return danteCommunicationsProtocol; }
        }

        bool IAllocatesStreamingResources.AllocateForOriginStream(StreamingResourceSpecification specification,
                                                                  Address source)
        {
            // True means the resource was allocated. The specification's slot is written only on
            // that path, and refused signals leave it untouched.
            switch (specification.Signal)
            {
                case Signals.Audio:
                    specification.Slot = slot;
                    return true;

                case Signals.Control:
                    return false;

                case Signals.Midi:
                    specification.Slot = slot;
                    return true;

                case Signals.MediaTransportData:
                    return false;

                case Signals.MuxAudio:
                    specification.Slot = slot;
                    return true;

                case Signals.NetworkConfig:
                    specification.Slot = slot;
                    return true;

                default:
                    // Any Signals value not listed here throws, so a new signal type needs its own
                    // case.
                    throw new ArgumentOutOfRangeException();
            }
        }

        bool IAllocatesStreamingResources.AllocateForThroughStream(StreamingResourceSpecification specification,
                                                                   IStreamsOut audioSource)
        {
            // No through stream is ever allocated, whatever the specification or source.
            return false;
        }

        #endregion
    }
}
