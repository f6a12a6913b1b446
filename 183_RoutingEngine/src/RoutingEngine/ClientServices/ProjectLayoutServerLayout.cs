using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Event args describing a routing information refresh that tells the frame
    /// to update the context for the specified routing query results.
    /// </summary>
    public class ProjectLayoutServerLayout
        : EventArgs
    {
        private readonly RoutingQueryResult[]
            results;

        public ProjectLayoutServerLayout(
            IEnumerable<RoutingQueryResult> results)
        {
            // The input is copied, so later changes to the caller's sequence do not reach this
            // instance.
            this.results =
                results.ToArray();
        }

        /// <summary>
        /// Gets a copy of the refreshed routing query results.
        /// </summary>
        public RoutingQueryResult[] Results
        {
            get
            {
                // A clone is returned each time, so handlers cannot change the results seen by
                // other handlers.
                return (RoutingQueryResult[])results.Clone();
            }
        }
    }
}
