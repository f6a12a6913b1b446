/*
 * Routing context that offers only a route database: subclasses supply Routes, and reading the
 * trace, server, network, streaming or client-manager property throws NotSupportedException.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
	internal abstract class RouteDatabaseContext : IRoutingContext
	{
		public SeverityTraceSource Trace { get { throw new NotSupportedException(); } }

		public abstract RouteDatabase Routes { get; }

		public RoutingServer RoutingServer { get { throw new NotSupportedException(); } }

		public NetManager NetManager { get { throw new NotSupportedException(); } }

		public Streaming.RouteStreamer StreamManager { get { throw new NotSupportedException(); } }

		public ClientManager ClientManager { get { throw new NotSupportedException(); } }
	}
}
