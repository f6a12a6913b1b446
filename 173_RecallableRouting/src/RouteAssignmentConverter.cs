/*
 * Turns each route into an assignment set of two assigner names, keeping the input order and
 * count.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik.FileSystem;

namespace RecallableRouting
{
    class RouteAssignmentConverter
    {
        public List<AssignmentSet> Convert(IEnumerable<PatchRoute> routes)
        {
			List<AssignmentSet> result = new List<AssignmentSet>();

			foreach (var route in routes)
			{
				result.Add(Convert(route));
			}

            return result;
        }

        private AssignmentSet Convert( PatchRoute route )
        {
            var result = new AssignmentSet();

            // Index 0 holds the destination name and index 1 the source name, and RoutingExecutor
            // reads them by position. A lookup that finds no assigner leaves null, and a missing
            // source leaves an empty string.
            string destAssigner = route.Destination.DestAssigner();
            string sourceAssigner = route.Source == null ? string.Empty : route.Source.SourceAssigner();
            
            result.Identifiers.Add( destAssigner );
            result.Identifiers.Add( sourceAssigner );

            return result;
        }
    }
}
