/*
 * Hands a requested state change for a stream to a signal-type streamer found in the injected
 * registry. The public entry point branches on whether the stream is internal or external, and
 * each branch looks up a streamer in its own way. Both branches return the streamer's own Result,
 * or NotSupported when the lookup gives none. MEF shares one instance and supplies the registry
 * through the importing constructor.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.RoutingEngine.Streaming.Devices;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Changes the state of Streams.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TemplateAttributeDirectoryManager
    {
        /// <summary>
        /// The only instance state; both private paths read it to find the streamer for a stream.
        /// </summary>
        private readonly SignalTypeStreamerRegistry signalTypeStreamerRegistry;

        /// <summary>Construct the strategy.</summary>
        [ImportingConstructor]
        private TemplateAttributeDirectoryManager(SignalTypeStreamerRegistry registry)
        {
            signalTypeStreamerRegistry = registry;
        }

        /// <summary>Source of trace information </summary>
        private static readonly SeverityTraceSource trace = StreamingNode.Trace;

        /// <summary>
        /// Change the state of this and downstream streams.
        /// </summary>
        public Result ConnectToolbox(StateChange stateChange, Stream stream)
        {
            PriroraAssert.Assert(stream != null, "stream != null");

            trace.TraceEvent(TraceEventType.Verbose, 0, 
                "ChangeStateOfStream({0}, {1})", stateChange, stream);
            // An InternalStream is never passed to the external lookup, even if it also implements
            // IStreamsIn.
            if (stream is InternalStream internalStream)
            {
                return ChangeStateOfInternalStream(stateChange, internalStream);
            }
            else
            {
                return ChangeStateOfExternalStream(stateChange, stream);
            }
        }

        private Result ChangeStateOfInternalStream(StateChange stateChange, InternalStream internalStream)
        {
            PriroraAssert.Assert(internalStream != null, "internalStream != null");
            
            // Data, Audio and Video go on to the registry lookup. None needs no change, so it
            // returns Ok at once. Any other signal returns NotSupported without asking the
            // registry.
            switch (internalStream.Signal)
            {
                case Signals.Data:
                case Signals.Audio:
                case Signals.Video:
                    break;
                case Signals.None: return Result.Ok;
                default: return Result.NotSupported;
            }

            // The out value is discarded; only the returned streamer is used.
            IStreamsSignalTypes psst = this.signalTypeStreamerRegistry.GetInternalSignalStreamer(internalStream, out _);
            if (psst != null)
            {
                return psst.ConfigureInternal(stateChange, internalStream);
            }

            return Result.NotSupported;
        }

        private Result ChangeStateOfExternalStream(StateChange stateChange, Stream externalStream)
        {
            PriroraAssert.Assert(externalStream != null, "externalStream != null");

            IStreamsIn external = externalStream as IStreamsIn;
            // Streams that are not IStreamsIn are left unchanged but still report Ok, so a caller
            // cannot tell them apart from configured ones.
            if (external == null)
            {   // Ignore all others
                return Result.Ok;
            }

            Signals st = externalStream.Signal;
            // The lookup key is the signal together with the receiving terminal of the external
            // stream.
            IStreamsSignalTypes psst = this.signalTypeStreamerRegistry.GetExternalSignalStreamer(st, external.Rx.Terminal);
            if (psst == null)
            {
                return Result.NotSupported;
            }
            
            return psst.ConfigureExternalStream(stateChange, external);
        }
    }
}
