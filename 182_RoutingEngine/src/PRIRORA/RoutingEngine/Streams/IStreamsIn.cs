/*
 * Marks a receiving stream: its Rx terminal and its feeding stream.
 */
namespace PRIRORA.RoutingEngine.Streams {

	public interface IStreamsIn {
		IStreamsOut FeedingStream { get; set; }

		TerminalSpecifier Rx { get; }
	}
}
