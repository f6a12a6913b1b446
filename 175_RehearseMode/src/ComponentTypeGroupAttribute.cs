/*
 * Base implementation of ISpecifiesRehearsalPaths that offers no paths: Regularities and
 * GetDisplayedRegulars are empty sequences and sub-host lookup throws NotSupportedException.
 * Subclasses supply only the DisplayedRegularsChanged event.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;

    internal abstract class ComponentTypeGroupAttribute : ISpecifiesRehearsalPaths
    {
        protected ComponentTypeGroupAttribute()
        {
        }

        public IEnumerable<AssignerRegularity> Regularities
        {
            get
            {
                yield break;
            }
        }

        /// <summary>
        /// Callers that take regularities from Regularities never get here, since that sequence is
        /// empty.
        /// </summary>
        public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
        {
            yield break;
        }

        public abstract event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;
    }
}
