/*
 * Abstract specifier that declares no rehearsal paths: it reports no regularities and no displayed
 * regulars, and it refuses sub-host lookup with NotSupportedException.
 */
using System;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    internal abstract class ReferenceTokenDatabaseEditor : ISpecifiesRehearsalPaths
    {
        protected ReferenceTokenDatabaseEditor() { }
        public System.Collections.Generic.IEnumerable<AssignerRegularity> Regularities { get { yield break; } }
        public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
        { throw new NotSupportedException(); }
        public System.Collections.Generic.IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
        { yield break; }
        /// <summary>
        /// Subclasses must supply this change event, because the base class declares it abstract
        /// and so cannot raise it.
        /// </summary>
        public abstract event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;
    }
}
