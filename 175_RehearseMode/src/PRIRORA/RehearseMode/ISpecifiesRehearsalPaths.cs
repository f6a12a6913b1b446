/*
 * Lists assigner regularities, maps each one to a sub-host, gives the displayed regulars for each
 * regularity, and raises DisplayedRegularsChanged with RegularityEventArgs.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using RehearseMode;

namespace PRIRORA.RehearseMode
{
    public interface ISpecifiesRehearsalPaths
    {
        IEnumerable<AssignerRegularity> Regularities { get; }

        SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity);

        IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity);

        event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;
    }
}
