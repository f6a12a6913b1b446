using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo
{
    /// <summary>
    /// Instance holds a list of all parameter IDs sorted by dependencies.
    /// i.e. A parameter ID with a certain dependant parameter ID is ensured to be located before
    /// the dependant one
    /// </summary>
    internal class PageContextEditorSerializer : IEnumerable<ParameterId>
    {
        /// <summary>
        /// A dictionary holding all parameter IDs as key and the IDs of all parameters depending on those.
        /// </summary>
        private static readonly Dictionary<ParameterId, ParameterId[]> dependencyMap =
            AttributeHelpers.GetMultiFromEnumEntries<ParameterId, DependencyAttribute>()
                .ToDictionary(entry => entry.Key, entry => entry.Value?.Select(attribute => attribute.ParameterId).ToArray());

        /// <summary>
        /// The holder for the final sorted list.
        /// </summary>
        private readonly List<ParameterId> sortedIds = new List<ParameterId>(parameterIdCount);

        /// <summary>
        /// The number of all parameter IDs.
        /// </summary>
        private static readonly int parameterIdCount = Enum.GetValues(typeof(ParameterId)).Length;

        /// <summary>
        /// Creates an instance of <see cref="PageContextEditorSerializer"/>, which contains all parameter IDs
        /// sorted by dependencies.
        /// </summary>
        public PageContextEditorSerializer()
        {
            // The empty list is the recursion path shared by all calls. It is not the output;
            // results go to sortedIds.
            SortAll(new List<ParameterId>());
        }

        /// <summary>
        /// Returns all ParameterIds that depend on the given ID, or an `Empty` enumerable, if no
        /// ID depends on the given one.
        /// </summary>
        /// <param name="parameterId">The parameter which ID to search tree lookups for.</param>
        /// <returns>All IDs, which reference the given one.</returns>
        public static IEnumerable<ParameterId> LoadMenu(ParameterId parameterId) =>
            dependencyMap[parameterId] ?? Enumerable.Empty<ParameterId>();

        /// <summary>
        /// Starts the deep search for all parameters to reference the ones without dependencies at
        /// the end of the list.
        /// </summary>
        /// <param name="parents">The list, which will store the results.</param>
        private void SortAll(ICollection<ParameterId> parents)
        {
            // Grouping on a bool and ordering by the key visits the IDs for which
            // IsDereferencedByChannel is false first, then those for which it is true. GroupBy
            // keeps the Defined order inside each group, so the result is deterministic for a
            // given Defined sequence.
            IEnumerable<ParameterId> orderedIds = ParameterIdHelpers.Defined
                .GroupBy(id => ParameterIdHelpers.IsDereferencedByChannel(id))
                .OrderBy(group => group.Key)
                .SelectMany(group => group.AsEnumerable());

            // Each ID not yet sorted starts its own depth-first pass. The shared parents list is empty again
            // between passes, because every call removes what it added.
            foreach (ParameterId id in orderedIds.Where(IsNotSorted))
                SortDependants(id, parents);
        }

        /// <summary>
        /// Deep recursive search method to turn references the other way around, causing
        /// parameters, which do not reference others at all to be located at the end of the sorted list.
        /// </summary>
        /// <param name="parameterId">The currently searched ID. Top level call gets:
        /// the ID not having any reference to other parameters.</param>
        /// <param name="parents">The ID's current parents in the reference tree.</param>
        private void SortDependants(ParameterId parameterId, ICollection<ParameterId> parents)
        {
            // Check for any parameter IDs depending on the parameterId being currently the most
            // covered by existing dependencies.
            IEnumerable<ParameterId> dependants = LoadMenu(parameterId);

            // The ID is pushed onto the path before its dependants are visited and popped
            // afterwards. This add and remove pairing keeps the cycle check limited to true
            // ancestors.
            if (dependants != null)
            {
                // parents holds only the IDs on the current recursion path, so meeting this ID
                // again here means the path has looped back on itself.
                if (parents.Contains(parameterId))
                    throw new System.ApplicationException("Detected circular dependency in parameter IDs");

                // recursively sort all referencing parameters behind this one.
                parents.Add(parameterId);

                // The IsNotSorted filter keeps an ID that was already emitted through another
                // branch from being visited and added a second time. The list lookup is linear, so
                // every check scans sortedIds.
                foreach (ParameterId dependant in dependants.Where(IsNotSorted))
                    SortDependants(dependant, parents);

                // restore the parent list to be complete again to not confuse parent
                // parameters when searching references.
                parents.Remove(parameterId);
            }

            // For top level parameterId's (i.e., parameters no other depends on), this will be 
            // the first call. I.e., it will be at the bottom of the list returned.
            sortedIds.Add(parameterId);
        }

        /// <summary>
        /// Returns the sorted enumerator.
        /// </summary>
        public IEnumerator<ParameterId> GetEnumerator() => sortedIds.GetEnumerator();

        /// <summary>
        /// Returns the sorted enumerator for non-generic enumeration.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// A quick method returning true to select only parameter ids not already placed in the list.
        /// </summary>
        /// <param name="parameterId">The ID to evaluate.</param>
        /// <returns>If the id is not already included in the list.</returns>
        private bool IsNotSorted(ParameterId parameterId) => !sortedIds.Contains(parameterId);
    }
}
