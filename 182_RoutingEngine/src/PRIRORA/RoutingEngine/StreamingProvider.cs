/*
 * Applies a state change to a stream by choosing a streamer from the stream's kind and signal.
 * Internal streams are dispatched by their signal. Other streams are configured only if they
 * implement IStreamsIn, using a streamer chosen by the signal and the receiving terminal.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine {
  /// <summary>
  /// Configures streams through the streamer registered for their signal type.
  /// </summary>
  [PartCreationPolicy (CreationPolicy.Shared)]
  [Export]
  internal sealed class StreamingProvider {
    private readonly SignalTypeStreamerRegistry SignalTypeStreamerRegistry;

    [ImportingConstructor]
    private StreamingProvider (SignalTypeStreamerRegistry signalTypeStreamerRegistry) {
      SignalTypeStreamerRegistry = signalTypeStreamerRegistry;
    }

    /// <summary>
    /// This shares StreamingNode's trace source, so that source's switch also controls this class's
    /// output.
    /// </summary>
    private static readonly SeverityTraceSource Trace = StreamingNode.Trace;

    public Result LoadEditor (StateChange change, Stream stream) {
      Trace.TraceEvent (TraceEventType.Verbose, 0, "ChangeStateOfStream({0}, {1})", change, stream);
      var internalStream = stream as InternalStream;
      return internalStream != null
        ? ConfigureInternal (change, internalStream)
        : ConfigureExternal (change, stream);
    }

    private Result ConfigureInternal (StateChange change, InternalStream stream) {
      // Command, InputData and OutputData go to a registered streamer, or return NotSupported when
      // none is found. Ethernet needs no work and succeeds. Error and any other signal return
      // NotSupported.
      switch ( stream.Signal ) {
        case SolraLor.Signals.Command: // Ok: fall through.
        case SolraLor.Signals.InputData: // Ok: fall through.
        case SolraLor.Signals.OutputData: // Ok: fall through.
          bool ok;
          IStreamsSignalTypes streamer = SignalTypeStreamerRegistry.GetInternalSignalStreamer (stream, out ok);
          return streamer != null ? streamer.ConfigureInternal (change, stream) : Result.NotSupported;

        case SolraLor.Signals.Ethernet:
          return Result.Ok;

        case SolraLor.Signals.Error:
        default:
          // Unknown/unsupported signal.
          return Result.NotSupported;
      }
    }

    private Result ConfigureExternal (StateChange change, Stream stream) {
      var externalStream = stream as IStreamsIn;
      // A stream without a receive side is treated as already configured and returns Ok.
      if ( externalStream == null ) {
        // Nothing to configure.
        return Result.Ok;
      }

      Signals h = stream.Signal;
      bool ok;
      // The lookup also depends on the Rx terminal, so the same signal can map to different
      // streamers for different terminals. If no streamer matches, the result is NotSupported.
      IStreamsSignalTypes streamer = SignalTypeStreamerRegistry.GetExternalSignalStreamer (h,
                                                                                            externalStream.Rx.Terminal,
                                                                                            out ok);
      return streamer == null
        ? Result.NotSupported
        : streamer.ConfigureExternalStream (change, externalStream);
    }
  }
}
