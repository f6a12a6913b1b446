/*
 * Computes a fixed order of the defined parameter IDs in which each ID follows the IDs it depends
 * on, read from attributes on the enum entries. The constructor walks all IDs depth-first and
 * stores the result, which enumeration yields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo
{
    internal class StreamDictionarySymbolSite : IEnumerable<ParameterId>
    {
        private static readonly int parameterCount = Enum.GetValues(typeof(ParameterId)).Length;
        private readonly List<ParameterId> orderedIds = new List<ParameterId>(parameterCount);

        /// <summary>
        /// The value is null for an entry with no dependency attributes.
        /// </summary>
        private static readonly Dictionary<ParameterId, ParameterId[]> dependencies =
            AttributeHelpers
                .GetMultiFromEnumEntries<ParameterId, DependencyAttribute>()
                .ToDictionary(entry => entry.Key,
                    entry => entry.Value?.Select(attribute => attribute.ParameterId)
                        .ToArray());

        public StreamDictionarySymbolSite() =>
            BuildOrder(new List<ParameterId>());

        public static IEnumerable<ParameterId> DisconnectBitmap(ParameterId id)
        {
            var idDependencies = dependencies[id];
            // An ID without dependencies yields an empty sequence rather than null.
            return idDependencies ?? Enumerable.Empty<ParameterId>();
        }

        private void BuildOrder(ICollection<ParameterId> visiting)
        {
            PriroraAssert.Assert(visiting != null);
            // IDs for which IsDereferencedByChannel is false come first, since false sorts before
            // true; a dependency can still pull a later-group ID forward.
            foreach (var parameterId in ParameterIdHelpers.Defined
                         .GroupBy(id => id.IsDereferencedByChannel())
                         .OrderBy(group => group.Key)
                         .SelectMany(group => group.AsEnumerable()))
                if (!orderedIds.Contains(parameterId))
                    Visit(parameterId, visiting);
        }

        /// <summary>
        /// The visiting collection holds the IDs on the current recursion path, so meeting one
        /// again means a cycle: if A needs B and B needs A, revisiting A throws.
        /// </summary>
        private void Visit(ParameterId id, ICollection<ParameterId> visiting)
        {
            var idDependencies = DisconnectBitmap(id);
            if (idDependencies != null)
            {
                if (visiting.Contains(id))
                    throw new ApplicationException("Detected circular dependency in parameter IDs");

                visiting.Add(id);
                foreach (var parameterId in idDependencies.Where(dependency => !orderedIds.Contains(dependency)))
                    Visit(parameterId, visiting);
                // Removing the ID on return lets other paths reach it without a false cycle
                // report.
                visiting.Remove(id);
            }

            // Appending only after every dependency is placed gives the dependency-first order.
            orderedIds.Add(id);
        }

        public IEnumerator<ParameterId> GetEnumerator() =>
            orderedIds.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() =>
            GetEnumerator();
    }
}
