using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	///     Interface to the routing engine for our services. Access to static data, honouring privacy policies etc should be
	///     implemented in the routing engine itself.
	///     New properties / services should be added here as required.
	/// </summary>
	public interface IRoutingContext
	{
		/// <summary>
		///     Gets the trace source used for tracing by the routing engine.
		/// </summary>
		SeverityTraceSource Trace { get; }

		/// <summary>
		///     Gets the server responsible for routing operations.
		/// </summary>
		RoutingServer RoutingServer { get; }

		/// <summary>
		///     Gets the main instance of <see cref="NetManager" />.
		/// </summary>
		NetManager NetManager { get; }

		/// <summary>
		///     Gets the <see cref="Streaming.RouteStreamer" /> which the instance of the routing engine is managing streamng for.
		/// </summary>
		Streaming.RouteStreamer StreamManager { get; }

		/// <summary>
		///     Gets the <see cref="RoutingEngine.ClientManager" /> which the instance of the routing engine managers resources
		///     for
		/// </summary>
		ClientManager ClientManager { get; }

		/// <summary>
		///     Gets the <see cref="RouteDatabase" /> which the instance of the routing engine is managing resources for.
		/// </summary>
		RouteDatabase Routes { get; }
	}
}
