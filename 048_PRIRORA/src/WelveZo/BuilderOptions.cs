using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo
{
    class BuilderOptions : IEnumerable<ParameterId>
    {
        private static readonly int parameterCount =
            Enum.GetValues(typeof(ParameterId)).Length;

        private readonly List<ParameterId> orderedIds =
            new List<ParameterId>(parameterCount);

        public BuilderOptions()
        {
            Build(new List<ParameterId>());
        }

        private static readonly Dictionary<ParameterId, ParameterId[]> dependencies =
            AttributeHelpers.GetMultiFromEnumEntries<ParameterId, DependencyAttribute>()
                .ToDictionary(entry => entry.Key,
                    entry => entry.Value?.Select(attribute => attribute.ParameterId).ToArray());

        public static IEnumerable<ParameterId> CheckPath(ParameterId id)
        {
            var dependsOn = dependencies[id];
            // A null entry means no dependencies.
            return dependsOn ?? Enumerable.Empty<ParameterId>();
        }

        private void Build(ICollection<ParameterId> visiting)
        {
            // Sorting the groups by key puts false before true, so parameters applied through a
            // channel come after all the others.
            foreach (var id in ParameterIdHelpers.Defined.GroupBy(parameter => parameter.IsDereferencedByChannel())
                .OrderBy(group => group.Key).SelectMany(group => group.AsEnumerable()).Where(IsNotOrdered))
            {
                Visit(id, visiting);
            }
        }

        private void Visit(ParameterId id, ICollection<ParameterId> visiting)
        {
            IEnumerable<ParameterId> dependsOn = CheckPath(id);

            if (dependsOn != null) {
                // visiting holds the chain currently being expanded; meeting an id on it again
                // means the dependencies form a loop.
                if (visiting.Contains(id))
                {
                    throw new ApplicationException("Detected circular dependency in parameter IDs");
                }

                visiting.Add(id);

                // Dependencies already placed are not expanded again.
                foreach (ParameterId dependency in dependsOn.Where(IsNotOrdered))
                {
                    Visit(dependency, visiting);
                }

                visiting.Remove(id);
            }

            // An id is appended only after its dependencies, so each precedes the parameters
            // needing it.
            orderedIds.Add(id);
        }

        public IEnumerator<ParameterId> GetEnumerator()
        {
            return orderedIds.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private bool IsNotOrdered(ParameterId id)
        {
            return !orderedIds.Contains(id);
        }
    }
}
