/*
 * Route IO registry base whose Sources and Dests both throw NotSupportedException, so users of
 * derived classes must not reach those two registries.
 */
using System;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;


namespace PRIRORA.RoutingEngine
{
	internal abstract class PackageStackActivityService<TSource, TDest> : RoutableIORegistry<TSource, TDest>
		where TSource : class, IRoutable
		where TDest : class, IRoutable
	{
		protected PackageStackActivityService(Signals signals)
			: base(signals)
		{}



		public override Registry<TSource> Sources
		{
			get { throw new NotSupportedException(); }
		}

		public override Registry<TDest> Dests
		{
			get { throw new NotSupportedException(); }
		}
	}
}
