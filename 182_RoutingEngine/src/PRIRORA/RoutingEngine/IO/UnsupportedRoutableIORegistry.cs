/*
 * Base for routable IO registries that keep no separate source or destination registry: reading
 * Sources or Dests always throws NotSupportedException.
 */
using System;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine.IO
{
	internal abstract class UnsupportedRoutableIORegistry<TSource, TDest> : RoutableIORegistry<TSource, TDest>
		where TSource : class, IRoutable
		where TDest : class, IRoutable
	{
		protected UnsupportedRoutableIORegistry(Signals signals) : base(signals)
		{}

		public override Registry<TSource> Sources { get { throw new NotSupportedException(); } }

		public override Registry<TDest> Dests { get { throw new NotSupportedException(); } }
	}
}
