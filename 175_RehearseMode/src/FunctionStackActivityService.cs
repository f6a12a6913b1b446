/*
 * Abstract base for path specifiers that report nothing: Regularities and GetDisplayedRegulars
 * both yield empty sequences, GetSubHostMappedToRegularity always throws NotSupportedException,
 * and subclasses only have to supply the DisplayedRegularsChanged event.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;

    internal abstract class FunctionStackActivityService : ISpecifiesRehearsalPaths
    {
        public abstract event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;

        public IEnumerable<AssignerRegularity> Regularities
        {
            get { yield break; }
        }

        public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
        {
            throw new System.NotSupportedException();
        }

        public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
        {
            yield break;
        }
    }
}
