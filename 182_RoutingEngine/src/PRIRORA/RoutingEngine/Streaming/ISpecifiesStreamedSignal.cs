using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine.Streaming
{
	/// <summary>
	///     Defines a stream
	/// </summary>
	public interface ISpecifiesStreamedSignal
	{
		/// <summary>
		///     The <see cref="Signals" /> that should be used when enqueuing signals.
		/// </summary>
		Signals Signal { get; }

		/// <summary>
		///     The source of the stream.
		/// </summary>
		Address Source { get; }

		/// <summary>
		///     The destination of the stream.
		/// </summary>
		Address Destination { get; }

		/// <summary>
		///     Returns an <see cref="IEnumerable{Stream}" /> stream that enumerates all the <see cref="Stream" /> objects which
		///     details all the different streams the owning entity demands through its outputs.
		/// </summary>
		IEnumerable<Stream> Streams { get; }

		/// <summary>
		///     Whether the enclosed address is an internal client address, i.e. a request for an output stream of the client
		///     will
		///     also satisfy the enclosed stream.
		/// </summary>
		bool IsInternal { get; }
	}
}
