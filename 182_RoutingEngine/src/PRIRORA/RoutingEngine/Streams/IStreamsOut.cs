/*
 * Marks a sending stream, exposing the Tx terminal it transmits from.
 */
namespace PRIRORA.RoutingEngine.Streams {

	public interface IStreamsOut {
		TerminalSpecifier Tx { get; }
	}
}
