/*
 * Builds and exposes an order of all defined ParameterId values in which each ID comes after the
 * IDs its DependencyAttribute entries name. The constructor walks the defined IDs and runs a
 * depth-first visit on each one not yet placed, so an ID's dependencies are added before the ID
 * itself.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo
{
    internal class ResourceScope : IEnumerable<ParameterId>
    {
        private static readonly int parameterCount = Enum.GetValues(typeof(ParameterId)).Length;

        private static readonly Dictionary<ParameterId, ParameterId[]> dependencies = AttributeHelpers
            .GetMultiFromEnumEntries<ParameterId, DependencyAttribute>().ToDictionary(
                entry => entry.Key,
                entry => entry.Value?.Select(attribute => attribute.ParameterId).ToArray());

        private readonly List<ParameterId> orderedIds = new List<ParameterId>(parameterCount);

        public ResourceScope()
        {
            ResolveOrder(new List<ParameterId>());
        }

        public static IEnumerable<ParameterId> DeployCommand(ParameterId id)
        {
            var h = dependencies[id];
            // An ID with no dependency attributes yields an empty sequence; an ID missing from the
            // dictionary throws KeyNotFoundException.
            return h ?? Enumerable.Empty<ParameterId>();
        }

        private void ResolveOrder(ICollection<ParameterId> visiting)
        {
            // Grouping by the boolean and ordering by key puts IDs where IsDereferencedByChannel
            // is false before those where it is true.
            foreach (var i in ParameterIdHelpers.Defined.GroupBy(id => id.IsDereferencedByChannel())
                .OrderBy(group => group.Key).SelectMany(group => group.AsEnumerable()))
            {
                if (IsNotYetOrdered(i))
                    Visit(i, visiting);
            }
        }

        private void Visit(ParameterId id, ICollection<ParameterId> visiting)
        {
            var h = DeployCommand(id);
            if (h != null)
            {
                // visiting holds the current recursion path, so meeting an ID already on it means
                // a cycle, e.g. A needs B and B needs A.
                if (visiting.Contains(id))
                    throw new ApplicationException("Detected circular dependency in parameter IDs");

                visiting.Add(id);
                foreach (var i in h.Where(IsNotYetOrdered))
                    Visit(i, visiting);

                visiting.Remove(id);
            }

            // Added only after its dependencies have been visited.
            orderedIds.Add(id);
        }

        public IEnumerator<ParameterId> GetEnumerator()
        {
            return orderedIds.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private bool IsNotYetOrdered(ParameterId id)
        {
            return !orderedIds.Contains(id);
        }
    }
}
