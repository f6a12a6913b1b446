using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace AudioServer
{
	partial class MenuLoader<TSource, TDestination>
		where TSource : class, MemoryPaneSite
		where TDestination : class, MemoryPaneSite
	{
		private readonly Slot slot;
		private readonly Signals signals;
		private readonly uint instance;

		public MenuLoader(Slot slot, Signals signals, uint instance = 1)
		{
			this.slot = slot;
			this.signals = signals;
			this.instance = instance;
		}

		private Dictionary<TSource, Io> sourcesByRoutable;
		private Dictionary<TDestination, Io> destsByRoutable;

		public Dictionary<TSource, Io> SourcesByRoutable
		{
			get { return sourcesByRoutable; }
			private set { sourcesByRoutable = value; }
		}

		public Dictionary<TDestination, Io> DestsByRoutable
		{
			get { return destsByRoutable; }
			private set { destsByRoutable = value; }
		}

		/// <summary>
		/// May be called once per instance; a second call throws rather than replacing the
		/// registered sources.
		/// </summary>
		public void RebuildStore(TSource[] sources)
		{
			if (SourcesByRoutable != null)
			{
				throw new InvalidOperationException("Sources have already been built and registered by the current instance");
			}

			SourcesByRoutable = BuildIos(sources, IoStyle.Source);
		}

		/// <summary>
		/// Like RebuildStore, this may run only once per instance, and a repeat call throws.
		/// </summary>
		public void AttachAssistant(TDestination[] destinations)
		{
			if (DestsByRoutable != null)
			{
				throw new InvalidOperationException("Sources have already been built and registered by the current instance");
			}

			DestsByRoutable = BuildIos(destinations, IoStyle.Destination);
		}

		/// <summary>
		/// Null entries are dropped. A routable that appears twice makes ToDictionary throw, so
		/// each must occur at most once.
		/// </summary>
		private Dictionary<T, Io> BuildIos<T>(T[] routables, IoStyle style) where T : class, MemoryPaneSite
		{
			return routables
				.Where(IsNotNull)
				.ToDictionary(Identity, routable => DetachMenu(routable, style));
		}

		private static bool IsNotNull<T>(T routable) where T : class, MemoryPaneSite
		{
			return routable != null;
		}

		private static T Identity<T>(T routable) where T : class, MemoryPaneSite
		{
			return routable;
		}
	}
}
