/*
 * Builds a fixed order of the ParameterIds from ParameterIdHelpers.Defined in which each id
 * follows the ids its DependencyAttribute entries name. The constructor walks the defined ids,
 * those whose IsDereferencedByChannel is false first, and adds each one after recursively adding
 * its missing dependencies. A shared visiting list holds the current chain, so a dependency cycle
 * throws. Enumerating the instance yields the stored order.
 */
using System;

using System.Collections;

using System.Collections.Generic;

using System.Linq;

using PRIRORA.WelveZo;

using PRIRORA.UtilsLib;



namespace PRIRORA.WelveZo

{

   

    internal class WindowTypeDirectoryManager : IEnumerable<ParameterId>

    {

        private static readonly int parameterIdCount = Enum.GetValues(typeof(ParameterId)).Length;

        /// <summary>
        /// Maps each id to the ids named by its DependencyAttribute entries. A value can be null,
        /// and DisconnectEditor turns that into an empty sequence.
        /// </summary>
        private static readonly Dictionary<ParameterId, ParameterId[]> dependencyMap =

          AttributeHelpers.GetMultiFromEnumEntries<ParameterId, DependencyAttribute>()

                          .ToDictionary(

                              c => c.Key,

                              c => c.Value?.Select(d => d.ParameterId).ToArray());



        public static IEnumerable<ParameterId> DisconnectEditor(ParameterId parameterId)

        {

            // The dictionary indexer throws KeyNotFoundException for an id that is not in the map.
            var dependencies = dependencyMap[parameterId];

            return dependencies ?? Enumerable.Empty<ParameterId>();

        }



        private readonly List<ParameterId> orderedIds = new List<ParameterId>(parameterIdCount);



        public WindowTypeDirectoryManager() => Build(new List<ParameterId>());

        private void Build(ICollection<ParameterId> visiting)

        {

            foreach (var c in ParameterIdHelpers.Defined

                                  .GroupBy(p => ParameterIdHelpers.IsDereferencedByChannel(p))

                                  .OrderBy(g => g.Key)

                                  .SelectMany(g => g.AsEnumerable()))

            {

                if (IsNotAdded(c))

                {

                    AddWithDependencies(c, visiting);

                }

            }

        }



        private void AddWithDependencies(ParameterId parameterId, ICollection<ParameterId> visiting)

        {

            var dependencies = DisconnectEditor(parameterId);

            if (dependencies != null)

            {

                // Reaching an id that is already on the current chain means it depends on itself,
                // for example A needs B and B needs A.
                if (visiting.Contains(parameterId))

                {

                    throw new System.ApplicationException("Detected circular dependency in parameter IDs");

                }

                visiting.Add(parameterId);

                foreach (var c in dependencies.Where(IsNotAdded))

                {

                    AddWithDependencies(c, visiting);

                }

                _ = visiting.Remove(parameterId);

            }

            // An id is added only after all its dependencies, so they come before it in the order.
            orderedIds.Add(parameterId);

        }

        public IEnumerator<ParameterId> GetEnumerator() => orderedIds.GetEnumerator();



        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();



        private bool IsNotAdded(ParameterId parameterId) => !orderedIds.Contains(parameterId);

    }



}
