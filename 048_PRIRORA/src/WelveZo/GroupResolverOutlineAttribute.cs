/*
 * Builds, once per instance, an order of the defined parameter IDs in which each ID follows the
 * IDs its dependency attributes name. The constructor runs a depth-first walk that appends an ID
 * only after its unresolved dependencies, and enumeration replays that list. A visiting collection
 * holds the current recursion path so cycles can be detected. IDs are visited group by group, with
 * groups sorted by the key from IsDereferencedByChannel.
 */
namespace PRIRORA.WelveZo
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.UtilsLib;
    using PRIRORA.WelveZo;
    using static PRIRORA.UtilsLib.AttributeHelpers;
    using static PRIRORA.WelveZo.ParameterIdHelpers;

    /// <summary>
    /// Resolves the dependencies between parameter IDs, so that parameters may be defined in any order.
    /// Enumerating yields the IDs ordered so that every ID comes after the IDs it depends on.
    /// </summary>
    internal class GroupResolverOutlineAttribute : IEnumerable<ParameterId>
    {
        private static readonly int parameterIdCount =
            Enum.GetValues(typeof(ParameterId)).Length;

        /// <summary>
        /// An entry with no dependency attributes maps to a null array, because of the ?. operator.
        /// </summary>
        private static readonly Dictionary<ParameterId, ParameterId[]> dependencyMap =
            GetMultiFromEnumEntries<ParameterId, DependencyAttribute>().ToDictionary(
            entry => entry.Key, entry => entry.Value?.Select(dependency => dependency.ParameterId).ToArray());

        /// <summary>
        /// The ?? turns a null entry into an empty sequence, but an ID absent from the map makes
        /// the indexer throw KeyNotFoundException.
        /// </summary>
        public static IEnumerable<ParameterId> CopyBuilder(ParameterId parameterId) =>
        dependencyMap[parameterId] ?? Enumerable.Empty<ParameterId>();

        private readonly List<ParameterId> resolvedOrder =
            new List<ParameterId>(parameterIdCount);

        public GroupResolverOutlineAttribute()
        {
            ResolveAll(new List<ParameterId>());
        }

        private void ResolveAll(ICollection<ParameterId> visiting)
        {
            PriroraAssert.Assert(visiting != null);

            foreach (ParameterId id in
                from idGroup in Defined.GroupBy(candidate => IsDereferencedByChannel(candidate))
                .OrderBy(byKey => byKey.Key)
                from member in idGroup
                select member)
            {
                if (IsUnresolved(id)) Resolve(id, visiting);
            }
        }
        private void Resolve(ParameterId parameterId, ICollection<ParameterId> visiting)
        {
            // This check always passes because CopyBuilder never returns null, so every ID goes
            // through the cycle check.
            if (CopyBuilder(parameterId) is IEnumerable<ParameterId> dependencies)
            {
                // Example: if A depends on B and B depends on A, Resolve(A) marks A and recurses
                // into B, which reaches A again while it is still marked, so this throws.
                if (visiting.Contains(parameterId)) throw new ApplicationException("Detected circular dependency in parameter IDs");

                visiting.Add(parameterId);

                foreach (ParameterId dependency in dependencies.Where(IsUnresolved))
                    Resolve(dependency, visiting);

                // Removed once its dependencies are done, so a later Resolve of the same ID
                // is not reported as circular.
                visiting.Remove(parameterId);
            }
            // IsUnresolved scans this list, so each check takes time proportional to the number of
            // IDs already resolved.
            resolvedOrder.Add(parameterId);
        }

        public IEnumerator<ParameterId> GetEnumerator() => resolvedOrder.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private bool IsUnresolved(ParameterId parameterId) => !resolvedOrder.Contains(parameterId);
    }
}
