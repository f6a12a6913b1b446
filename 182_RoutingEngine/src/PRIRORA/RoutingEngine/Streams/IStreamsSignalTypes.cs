/*
 * Defines the Start and Stop actions and the contract for a component handling given signal types.
 * The component starts or stops an internal stream, or a link from an origin or through stream to
 * a through or terminal stream, and reports a Result.
 */
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine.Streams {

    public enum StateChange
    {
        Start,
        Stop
    }

    public interface IStreamsSignalTypes {
		Signals SignalTypes { get; }

		bool SupportsInternalStreams { get; }

		Result ConfigureInternal(
            StateChange action,
			InternalStream internalStream);

		Result ConfigureOriginToTerminal(
            StateChange action,
			OriginStream fromStream,
			TerminalStream toStream);

		Result ConfigureThroughToTerminal(
            StateChange action,
			ThroughStream fromStream,
			TerminalStream toStream);

		Result ConfigureOriginToThrough(
            StateChange action,
			OriginStream fromStream,
			ThroughStream toStream);

		Result ConfigureThroughToThrough(
            StateChange action,
			ThroughStream fromStream,
			ThroughStream toStream);
	}
}
