using System.Collections.Generic;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// Stands in for a signal type streamer of the audio engine: it takes internal and external audio
    /// streams and records the state changes asked of it.
    /// </summary>
    internal sealed class RecordingStreamer : IStreamsSignalTypes
    {
        public readonly List<StateChange> InternalChanges = new List<StateChange>();

        public readonly List<string> ExternalChanges = new List<string>();

        public Signals SignalTypes => Signals.Audio;

        public bool SupportsInternalStreams => true;

        public INominatesStreams StreamsNominator => null;

        public Result ConfigureInternal(StateChange action, InternalStream internalStream)
        {
            lock (InternalChanges) InternalChanges.Add(action);
            return Result.Ok;
        }

        public Result ConfigureOriginToTerminal(StateChange action, OriginStream fromStream, TerminalStream toStream)
        {
            lock (ExternalChanges) ExternalChanges.Add(action + " " + fromStream.Tx.Terminal + " slot " + fromStream.Tx.SlotNumber + " > " + toStream.Rx.Terminal + " slot " + toStream.Rx.SlotNumber);
            return Result.Ok;
        }

        public Result ConfigureThroughToTerminal(StateChange action, ThroughStream fromStream, TerminalStream toStream) => Result.Ok;

        public Result ConfigureOriginToThrough(StateChange action, OriginStream fromStream, ThroughStream toStream) => Result.Ok;

        public Result ConfigureThroughToThrough(StateChange action, ThroughStream fromStream, ThroughStream toStream) => Result.Ok;
    }
}
