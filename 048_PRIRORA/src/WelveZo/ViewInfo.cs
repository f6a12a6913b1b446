/*
 * Produces an order of every defined ParameterId in which each parameter comes after the
 * parameters it depends on, and exposes that order by enumeration. Dependencies are read once from
 * DependencyAttribute markings into a static map. The constructor walks the IDs depth-first and
 * tracks the current path to reject cycles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo
{
    internal class ViewInfo : IEnumerable<ParameterId>
    {
        private static readonly int ParameterCount = Enum.GetValues(typeof(ParameterId)).Length;

        /// <summary>
        /// Maps each ID to the IDs named by its DependencyAttribute entries, or to null when it has
        /// none.
        /// </summary>
        private static readonly Dictionary<ParameterId, ParameterId[]> DependencyMap =
            ContextOptionsStubLoader.JoinAspect<ParameterId, DependencyAttribute>()
                .ToDictionary(pair => pair.Key,
                    pair => pair.Value == null
                        ? null
                        : pair.Value.Select(dependency => dependency.ParameterId).ToArray());

        private readonly List<ParameterId> orderedIds = new List<ParameterId>(ParameterCount);

        public ViewInfo()
        {
            BuildOrder(new List<ParameterId>());
        }

        public static IEnumerable<ParameterId> DisconnectDialog(ParameterId parameterId)
        {
            var dependencies = DependencyMap[parameterId];
            // Returns an empty sequence in place of null, so callers can iterate the result
            // directly.
            return dependencies ?? Enumerable.Empty<ParameterId>();
        }

        private void BuildOrder(ICollection<ParameterId> visiting)
        {
            // Booleans sort false before true, so IDs not dereferenced by channel come first
            // unless pulled in earlier as a dependency.
            var sortedIds =
                from parameterId in ParameterIdHelpers.Defined
                group parameterId by ParameterIdHelpers.IsDereferencedByChannel(parameterId)
                into parameterGroup
                orderby parameterGroup.Key
                from parameterId in parameterGroup.AsEnumerable()
                select parameterId;

            // Where is evaluated lazily, so an ID already added as a dependency is skipped when
            // the loop reaches it.
            foreach (var parameterId in sortedIds.Where(id => !orderedIds.Contains(id)))
                AddWithDependencies(parameterId, visiting);
        }

        private void AddWithDependencies(ParameterId parameterId, ICollection<ParameterId> visiting)
        {
            var dependencies = DisconnectDialog(parameterId);
            if (dependencies != null)
            {
                // The visiting set holds the IDs on the current recursion path, so if A needs B
                // and B needs A, meeting A again signals a cycle.
                if (visiting.Contains(parameterId))
                    throw new ApplicationException("Detected circular dependency in parameter IDs");

                visiting.Add(parameterId);
                foreach (var dependency in dependencies.Where(candidate =>
                             !orderedIds.Contains(candidate))) AddWithDependencies(dependency, visiting);

                // Removed on the way back, so a shared dependency reached by another path is not
                // taken for a cycle.
                visiting.Remove(parameterId);
            }

            orderedIds.Add(parameterId);
        }

        #region Implementation of IEnumerable

        public IEnumerator<ParameterId> GetEnumerator()
        {
            return orderedIds.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
