/*
 * Orders every defined ParameterId so that each id comes after the ids it depends on, as declared
 * by DependencyAttribute on the enum entries. The constructor walks the defined ids and appends
 * each one only after its dependencies have been appended. A shared visiting collection tracks the
 * current recursion path to detect cycles. Enumerating an instance yields the finished order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo
{
    class ActivityTypeActivityQueue : IEnumerable<ParameterId>
    {
        #region Dependencies definitions

        private static readonly int parameterIdCount = Enum.GetValues(typeof (ParameterId)).Length;
        private readonly List<ParameterId> orderedParameterIds = new List<ParameterId>(parameterIdCount);

        /// <summary>
        /// Entries without a DependencyAttribute map to null, which ConnectEmulator turns into an
        /// empty sequence.
        /// </summary>
        private static readonly Dictionary<ParameterId, ParameterId[]>
            dependencies = AttributeHelpers.GetMultiFromEnumEntries<ParameterId, DependencyAttribute>()
                .ToDictionary(entry => entry.Key,
                              entry => entry.Value?.Select(attribute => attribute.ParameterId).ToArray());

        #endregion Dependencies definitions

        public static IEnumerable<ParameterId> ConnectEmulator(ParameterId parameterId)
        {
            IEnumerable<ParameterId> h = dependencies[parameterId];
            return h ?? Enumerable.Empty<ParameterId>();
        }

        public ActivityTypeActivityQueue()
        {
            BuildList(new List<ParameterId>());
        }

        #region Build list

        private void BuildList(ICollection<ParameterId> visiting)
        {
            PriroraAssert.Assert(visiting != null);

            // Ordering the groups by their bool key visits ids not dereferenced by channel first.
            // Dependencies can still pull an id from the later group forward.
            foreach (ParameterId parameterId in
                ParameterIdHelpers.Defined.GroupBy(id => ParameterIdHelpers.IsDereferencedByChannel(id))
                    .OrderBy(group => group.Key)
                    .SelectMany(group => group.AsEnumerable())
                    .Where(IsNotYetAdded))
            {
                AddWithDependencies(parameterId, visiting);
            }
        }

        /// <summary>
        /// Dependencies are appended before the id itself. For example, if A depends on B, the list
        /// gets B and then A.
        /// </summary>
        private void AddWithDependencies(ParameterId parameterId, ICollection<ParameterId> visiting)
        {
            IEnumerable<ParameterId> h = ConnectEmulator(parameterId);
            if (h != null)
            {
                // Meeting an id that is already on the current path means there is a cycle.
                if (visiting.Contains(parameterId))
                {
                    throw new ApplicationException("Detected circular dependency in parameter IDs");
                }

                visiting.Add(parameterId);
                // Where is evaluated lazily, so ids added by an earlier sibling's recursion are
                // skipped.
                foreach (ParameterId dependentParameterId in h.Where(IsNotYetAdded))
                    AddWithDependencies(dependentParameterId, visiting);

                // Removing the id on return keeps visiting equal to the current path. Without
                // this, shared (diamond) dependencies would be reported as cycles.
                visiting.Remove(parameterId);
            }

            orderedParameterIds.Add(parameterId);
        }

        #endregion Build list

        public IEnumerator<ParameterId> GetEnumerator() => orderedParameterIds.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private bool IsNotYetAdded(ParameterId parameterId) => !orderedParameterIds.Contains(parameterId);
    }
}
