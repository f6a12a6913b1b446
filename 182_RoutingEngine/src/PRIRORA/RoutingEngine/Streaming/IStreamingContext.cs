using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine.Streaming
{
	/// <summary>
	///     Interface to the Routing Engine for the streaming service...
	/// </summary>
	public interface IStreamingContext
	{
		/// <summary>
		///     Gets the trace source used for tracing by the routing engine
		/// </summary>
		TraceSource Trace { get; }

		/// <summary>
		///     Gets the main instance of <see cref="NetManager" />.
		/// </summary>
		NetManager NetManager { get; }

		/// <summary>
		///     Gets a registry for <see cref="StreamingNode" /> used for streaming.
		/// </summary>
		/// <seealso cref="Registry{TRegistry,TRegistree}" />
		/// <seealso cref="StreamingNode" />
		/// <seealso cref="HostID" />
		Registry<HostID, StreamingNode> Nodes { get; }

		/// <summary>
		///     Gets the collection of extensions which nominate anit-stream nodes to be part of the solution to a given stream.
		/// </summary>
		INominatesNodes[] NodeNominators { get; }
	}
}
