/*
 * Builds, on construction, one ordering of the defined parameter IDs in which every ID follows the
 * IDs it depends on, and exposes that ordering through enumeration. The static constructor reads
 * each ID's dependencies from its enum attributes into a shared map. BuildOrder walks the defined
 * IDs and places each one through a depth-first AddWithDependencies, which throws on a dependency
 * cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo
{
    /// <summary>
    /// Sorts the parameters into the correct partition order.
    /// </summary>
    class PartitionOptions : IEnumerable<ParameterId>
    {
        /// <summary>
        /// Filled once by the constructor; its capacity is the enum's value count, because the
        /// static constructor runs before instance field initializers.
        /// </summary>
        private readonly List<ParameterId> orderedIds = new List<ParameterId>(parameterCount);
        private static readonly int parameterCount;
        /// <summary>
        /// Maps each ID to its dependency IDs, or to null when its entry has no value; SearchStream
        /// turns null into an empty sequence.
        /// </summary>
        private static readonly Dictionary<ParameterId, ParameterId[]> dependencyMap;

        public PartitionOptions()
        {
            BuildOrder(new List<ParameterId>());
        }

        static PartitionOptions()
        {
            parameterCount = Enum.GetValues(typeof(ParameterId)).Length;

            dependencyMap = AttributeHelpers.GetMultiFromEnumEntries<ParameterId, DependencyAttribute>()
                                              .ToDictionary(entry => entry.Key,
                                                            entry => (
                                                                                entry.Value != null
                                                                                    ? entry.Value.Select(dependency => dependency.ParameterId).ToArray()
                                                                                    : null
                                                                            ));
        }

        public static IEnumerable<ParameterId> SearchStream(ParameterId parameterId)
        {
            // The Dictionary indexer throws KeyNotFoundException for an ID with no entry in the
            // map.
            ParameterId[] dependencies = dependencyMap[parameterId];
            ParameterId[] result = dependencies;
            return (result != null ? result : Enumerable.Empty<ParameterId>());
        }


        private void BuildOrder(ICollection<ParameterId> visiting)
        {
            // Ordering by the bool key puts IDs whose IsDereferencedByChannel result is false
            // ahead of those where it is true, though a dependency can still pull an ID in
            // earlier.
            foreach (ParameterId parameterId in ParameterIdHelpers.Defined.GroupBy(IsDereferencedByChannel)
                                                                     .OrderBy(group => group.Key)
                                                                     .SelectMany(group => group.AsEnumerable()))
            {
                if (!orderedIds.Contains(parameterId))
                {
                    AddWithDependencies(parameterId, visiting);
                }
            }
        }

        private void AddWithDependencies(ParameterId parameterId, ICollection<ParameterId> visiting)
        {
            IEnumerable<ParameterId> dependencies;
            if((dependencies = SearchStream(parameterId)) != null)
            {
                // Visiting holds the chain of IDs currently being expanded, so meeting one again
                // means a cycle.
                if(visiting.Contains(parameterId))
                {
                    throw new ApplicationException("Detected circular dependency in parameter IDs");
                }

                visiting.Add(parameterId);

                // Where is lazy, so each check sees IDs added by earlier siblings. If A depends on
                // B and C, and B depends on C, the order becomes C, B, A, with C skipped once B's
                // expansion has added it.
                foreach(ParameterId dependencyId in dependencies.Where(e => !orderedIds.Contains(e)))
                {
                    AddWithDependencies(dependencyId, visiting);
                }

                visiting.Remove(parameterId);
            }

            // Appended only after all of its dependencies, which is what gives the ordering.
            orderedIds.Add(parameterId);
        }

        #region IEnumerable implementation

        public IEnumerator<ParameterId> GetEnumerator()
        {
            return orderedIds.GetEnumerator();
        }

        #endregion

        #region IEnumerable implementation

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        private static bool IsDereferencedByChannel(ParameterId parameterId)
        {
           return ParameterIdHelpers.IsDereferencedByChannel(parameterId);
        }
    }
}
