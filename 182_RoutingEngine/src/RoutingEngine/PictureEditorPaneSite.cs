using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Event arguments for the <see cref="AzimuthAssignerConfig.Pci"/> routing event.
    /// </summary>
    public class TeltanexEditorPaneSite : EventArgs
    {
        readonly RoutingDomain[] domains;

        public TeltanexEditorPaneSite(IEnumerable<RoutingDomain> domains)
        {
            // The input is copied once, so later changes to the caller's sequence do not reach
            // these arguments.
            this.domains = domains.ToArray();
        }

        /// <summary>
        /// The routing domains resulting from a routing pass.
        /// </summary>
        public RoutingDomain[] RebuildNode
        {
            // Each read returns a fresh shallow copy, so callers cannot reorder or replace the
            // stored domains, though the domain objects themselves are shared.
            get { return (RoutingDomain[])domains.Clone(); }
        }
    }
}
