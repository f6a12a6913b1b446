namespace PRIRORA.RoutingEngine {
  using System.ComponentModel.Composition;
  using System.Diagnostics;

  using PRIRORA.SolraLor;
  using PRIRORA.Severity;
  using PRIRORA.RoutingEngine;
  using PRIRORA.RoutingEngine.Streaming;

  [Export, PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class PluginDictionaryConditionInfo {
    static readonly SeverityTraceSource trace = StreamingNode.Trace;
    readonly SignalTypeStreamerRegistry registry;

    #region Constructors (1)

    [ImportingConstructor]
    PluginDictionaryConditionInfo(SignalTypeStreamerRegistry registry) {
      this.registry = registry;
    }

    #endregion Constructors

    #region Public Methods (1)

    /// <summary>
    /// Configures a <see cref="Stream"/> for transport; this may include allocating resources, creating HAL configurations, and potentially marshalling stream-related data.
    /// </summary>
    /// <param name="change">The <see cref="StateChange"/> to indicate what state the <see cref="Stream"/> is going to.</param>
    /// <param name="stream">The <see cref="Stream"/> to configure.</param>
    /// <returns>The <see cref="Result"/> of the action.</returns>
    public Result ReplaceControl(StateChange change, Stream stream) {
      // The arguments are passed to the trace call as given.
      trace.TraceEvent(TraceEventType.Verbose, 0, "ChangeStateOfStream({0}, {1})", change, stream);

      var activeStream = stream as InternalStream;
      // InternalStream takes the internal path; every other stream type is treated as external.
      return activeStream == null ? ChangeExternalStream(change, stream) : ChangeInternalStream(change, activeStream);
    }

    #endregion Public Methods

    #region Private Methods (2)

    /// <summary>
    /// Configures an <see cref="InternalStream"/> with its internal signal streamer.
    /// </summary>
    /// <param name="change">The <see cref="StateChange"/> in progress.</param>
    /// <param name="stream">The <see cref="InternalStream"/> to configure.</param>
    /// <returns>The <see cref="Result"/> of the configuration.</returns>
    Result ChangeInternalStream(StateChange change, InternalStream stream) {
      // Control signals need no streamer and succeed at once; signal types not listed here are
      // rejected.
      switch (stream.Signal) {
      case Signals.Audio:
      case Signals.Video:
      case Signals.Video3d:
        break;
      case Signals.Control:
        return Result.Ok;
      default:
        return Result.NotSupported;
      }

      bool useTasks;
      var internalStreamer = registry.GetInternalSignalStreamer(stream, out useTasks);
      if (internalStreamer != null) {
        return internalStreamer.ConfigureInternal(change, stream);
      }
      return Result.NotSupported;
    }
    #endregion

    Result ChangeExternalStream(StateChange change, Stream stream) {
      var externalStream = stream as IStreamsIn;
      // A stream that does not receive (is not IStreamsIn) needs no external set-up, so it counts
      // as success.
      if (externalStream == null) return Result.Ok;

      var signal = stream.Signal;
      bool useTasks;
      // The external streamer is chosen by the signal and the receiving terminal; the useTasks
      // output is not used.
      var ei = this.registry.GetExternalSignalStreamer(signal, externalStream.Rx.Terminal, out useTasks);

      if (ei == null)
        return Result.NotSupported;
      return ei.ConfigureExternalStream(change, externalStream);
    }
  }
}
