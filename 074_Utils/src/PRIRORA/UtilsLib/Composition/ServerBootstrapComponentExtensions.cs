/*
 * Writes a verbose trace event naming the concrete type of a bootstrap component as it is
 * constructed. There is one extension overload per bootstrap interface, and both share a single
 * formatting helper and a public static trace source.
 */
namespace PRIRORA.UtilsLib.Composition
{
	using System;
	using System.Diagnostics;

	
	/// <summary>
	/// Extension methods for <see cref="IServerBootstrapComponent"/> classes.
	/// </summary>
	public static class ServerBootstrapComponentExtensions
	{
		public static readonly TraceSource Trace = new TraceSource(
			"PRIRORA.UtilsLib.Composition.ServerBootstrapComponent",
			SourceLevels.Information
		);

		public static void TraceConstructionExtension(this IServerBootstrapComponent serverBootstrapComponent)
		{
			// GetType reports the most derived type even when it is called from a base-class
			// constructor.
			TraceComposing(serverBootstrapComponent.GetType());
		}

		public static void TraceConstructionExtension(this IServerEarlyBootstrapComponent serverBootstrapComponent)
		{
			TraceComposing(serverBootstrapComponent.GetType());
		}

		private static void TraceComposing(Type componentType)
		{
			string message = string.Format("{0} implemented by {1} now composing.",
				typeof(IServerBootstrapComponent).Name,
				componentType
			);

			Trace.TraceEvent(TraceEventType.Verbose, 0, message);
		}
	}
}
