using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo
{
    /// <summary>
    /// Parameter dependency iterator
    /// </summary>
    internal class DiskStream: IEnumerable<ParameterId>
    {

        // all parameter IDs
        private static readonly Int32 parameterCount = Enum.GetValues(typeof(ParameterId)).Length;

        // hash table of parameter dependencies
        private static readonly Dictionary<ParameterId, ParameterId[]> dependencies = AttributeHelpers.GetMultiFromEnumEntries<ParameterId, DependencyAttribute>()
                .ToDictionary(c => c.Key, c => c.Value?.Select(d => d.ParameterId).ToArray());

        // temporary working array holding the list of dependencies when calling the iterator.
        // this is needed in order to return the dependencies ordered
        private readonly List<ParameterId> orderedIds = new List<ParameterId>(parameterCount);

        /// <summary>
        /// Return the dependency list of a parameter ID, or an empty list of no dependencies are defined.
        /// </summary>
        /// <param name="id">parameter ID</param>
        /// <returns></returns>
        public static IEnumerable<ParameterId> FormatLine(ParameterId id) {
            // The indexer throws KeyNotFoundException for an ID with no entry in the table. An
            // entry with no Dependency attributes holds null, which becomes an empty sequence.
            var h = dependencies[id];
            return h ?? Enumerable.Empty<ParameterId>();
        }

        public DiskStream() {

            // Check each defined parameter recursively to find all dependencies and build a list in the correct order.
            // This is not supposed to fail, unless an invalid dependency tree has been defined.
            BuildOrder(new List<ParameterId>());
        }

        /// <summary>
        /// Check the parent and all daughter objects and build the dependency list in reverse order.
        /// </summary>
        /// <param name="id">Parameter ID</param>
        /// <param name="parents">List of parent objects</param>
        private void Navigate(ParameterId id, ICollection<ParameterId> parents) {
            var h = FormatLine(id);
            if (h != null) { // dependent? if so...
                // parents holds only the chain currently being descended, so meeting the same ID
                // again on that chain means the dependencies form a loop.
                if (parents.Contains(id))
                    throw new ApplicationException("Detected circular dependency in parameter IDs");
                parents.Add(id); // add self to list of parent ojects
                // Dependencies already appended are skipped, so shared dependencies are not walked
                // a second time.
                foreach (var j in h.Where(IsNotListed))
                    Navigate(j, parents); // check daughters
                // The ID leaves the chain on the way back up, so a dependency shared by two
                // separate branches is not reported as circular.
                parents.Remove(id); // remove self
            }
            // Each ID is appended only after all of its dependencies have been visited, so in the
            // finished list dependencies come before the parameters that need them.
            orderedIds.Add(id); // add self to list (in reverse order!)
        }

        /// <summary>
        /// Navigate every defined parameter ID, those not dereferenced by channel first
        /// </summary>
        /// <param name="parents">list of parent parameter IDs</param>
        private void BuildOrder(ICollection<ParameterId> parents) {
            // Grouping by a Boolean key and ordering by it puts false before true, so parameters
            // not dereferenced by channel are navigated first.
            foreach (var i in ParameterIdHelpers.Defined
                .GroupBy(c => ParameterIdHelpers.IsDereferencedByChannel(c)).OrderBy(c => c.Key)
                .SelectMany(c => c.AsEnumerable()).Where(IsNotListed))
                Navigate(i, parents); // navigate object and its dependent children
        }

        // Enumerates the ordered dependency list built by the constructor
        public IEnumerator<ParameterId> GetEnumerator() {
            return orderedIds.GetEnumerator();
        }

        // interface biolerplate code
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        // The iterator builds a list of parameters with its dependencies defined. The order of results in this list is convoluted,
        // so this fuction is used to check if the parameter has already been referred to while building the list.
        private Boolean IsNotListed(ParameterId id) {
            // This is a linear scan of the list, so each check grows with the number of IDs
            // already ordered.
            return !orderedIds.Contains(id);
        }
    }
}
