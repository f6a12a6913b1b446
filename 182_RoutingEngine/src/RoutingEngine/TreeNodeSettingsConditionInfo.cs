/*
 * Base for IO registries over two routable types that drops the typed Sources and Dests views.
 * Both throw NotSupportedException, so code using such a registry must not read them.
 */
using System;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;

#pragma warning disable 0618

namespace PRIRORA.RoutingEngine
{
    internal abstract class TreeNodeSettingsConditionInfo<TSource, TDest> : RoutableIORegistry<TSource, TDest>
        where TSource : class, IRoutable where TDest : class, IRoutable
    {
        protected TreeNodeSettingsConditionInfo(Signals signals) : base(signals)
        {
        }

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
