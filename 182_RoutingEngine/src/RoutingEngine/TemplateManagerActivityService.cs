/*
 * Abstract IRoutingContext that exposes only Routes, which subclasses supply; every other member
 * throws NotSupportedException when read, so it suits code that touches just the route database.
 */
#region Using directives

using System;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.Severity.Collections.Interfaces;

#endregion

namespace PRIRORA.RoutingEngine
{
	internal abstract class TemplateManagerActivityService : IRoutingContext
	{
		#region Constructors

		protected TemplateManagerActivityService()
		{
		}

		#endregion

		#region Interface implementations : IRoutingContext

		/// <summary>
		/// An expression-bodied throw fires on each access, not at construction.
		/// </summary>
		public SeverityTraceSource Trace => throw new NotSupportedException();

		public RoutingServer RoutingServer => throw new NotSupportedException();

		public NetManager NetManager => throw new NotSupportedException();

		public abstract RouteDatabase Routes { get; }

		public RouteStreamer StreamManager => throw new NotSupportedException();

		public ClientManager ClientManager => throw new NotSupportedException();

		#endregion
	}
}
