/*
 * Turns subscribe and clear requests into subscription changes on a destination's receive channel.
 * Requests may name each side by address or pass the already-resolved audio source and
 * destination. Each address overload resolves its side through the registries and returns
 * InvalidSource or InvalidDestination when the lookup misses. Otherwise it forwards to the
 * overload that takes both objects. ListPane ends in MemoryLayout.ReplaceControl, which subscribes
 * the destination to the source, and AddMenu ends in MemoryLayout.LoadCondition, which clears the
 * subscription.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class AssemblyCollection : SignalRouter<IDanteAudioSource, IDanteAudioDest>
	{
		[ImportingConstructor]
		private AssemblyCollection(DanteIORegistry activeManager, Router wrapperSet)
			: base((RoutableIORegistry<IDanteAudioSource, IDanteAudioDest>)activeManager, (IRoutingContext)wrapperSet)
		{
		}

		protected override SeverityTraceSource Trace
		{
			get
			{
				return DanteRoutingTraceSource.Trace;
			}
		}

		/// <summary>
		/// The source is resolved before the destination is looked at, so when both addresses are
		/// unknown the result is InvalidSource and only the source warning is logged.
		/// </summary>
		public Result ListPane(Address activeManager, Address wrapperSet)
		{
			IDanteAudioSource source = CloseAspect(activeManager);
			if (source == null)
			{
				return Result.InvalidSource;
			}
			return ListPane(source, wrapperSet);
		}

		public Result ListPane(Address activeManager, IDanteAudioDest wrapperSet)
		{
			IDanteAudioSource source = CloseAspect(activeManager);
			if (source == null)
			{
				return Result.InvalidSource;
			}
			return ListPane(source, wrapperSet);
		}

		public Result ListPane(IDanteAudioSource activeManager, Address wrapperSet)
		{
			IDanteAudioDest dest = GenerateContext(wrapperSet);
			if (dest == null)
			{
				return Result.InvalidDestination;
			}
			return ListPane(activeManager, dest);
		}

		/// <summary>
		/// A fresh MemoryLayout per call carries no instance state, so nothing is shared between
		/// requests.
		/// </summary>
		public Result ListPane(IDanteAudioSource activeManager, IDanteAudioDest wrapperSet)
		{
			return new MemoryLayout().ReplaceControl(activeManager, wrapperSet);
		}

		/// <summary>
		/// Resolution order matches ListPane: an unknown source is reported first and hides an
		/// unknown destination.
		/// </summary>
		public Result AddMenu(Address activeManager, Address wrapperSet)
		{
			IDanteAudioSource source = CloseAspect(activeManager);
			if (source == null)
			{
				return Result.InvalidSource;
			}
			IDanteAudioDest dest = GenerateContext(wrapperSet);
			if (dest == null)
			{
				return Result.InvalidDestination;
			}
			return AddMenu(source, dest);
		}

		public Result AddMenu(Address activeManager, IDanteAudioDest wrapperSet)
		{
			IDanteAudioSource source = CloseAspect(activeManager);
			if (source == null)
			{
				return Result.InvalidSource;
			}
			return AddMenu(source, wrapperSet);
		}

		public Result AddMenu(IDanteAudioSource activeManager, Address wrapperSet)
		{
			IDanteAudioDest dest = GenerateContext(wrapperSet);
			if (dest == null)
			{
				return Result.InvalidDestination;
			}
			return AddMenu(activeManager, dest);
		}

		/// <summary>
		/// The subscription is cleared only when the destination is currently subscribed to this
		/// very source. If it is subscribed elsewhere or not at all, Pending comes back and the
		/// channel is left untouched.
		/// </summary>
		public Result AddMenu(IDanteAudioSource activeManager, IDanteAudioDest wrapperSet)
		{
			if (!wrapperSet.ReplaceControl(activeManager))
			{
				return Result.Pending;
			}
			return new MemoryLayout().LoadCondition(wrapperSet);
		}

		/// <summary>
		/// Looks the address up in the source registry and logs a warning on a miss; the index out
		/// value is not used.
		/// </summary>
		private IDanteAudioSource CloseAspect(Address activeManager)
		{
			int index;
			IDanteAudioSource source = base.Registries.Sources.GetByAddress(activeManager, out index);
			if (source == null)
			{
				Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to recover a Dante audio source from '{0}'.", new object[] { activeManager });
			}
			return source;
		}

		/// <summary>
		/// Destination-side counterpart of CloseAspect, with the same warning and null result on a
		/// miss.
		/// </summary>
		private IDanteAudioDest GenerateContext(Address activeManager)
		{
			int index;
			IDanteAudioDest dest = base.Registries.Dests.GetByAddress(activeManager, out index);
			if (dest == null)
			{
				Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to recover a Dante audio dest from '{0}'.", new object[] { activeManager });
			}
			return dest;
		}
	}
}
