/*
 * Builds, once in the constructor, an ordering of the defined ParameterId values in which every id
 * comes after its dependencies, then enumerates it. Dependencies come from DependencyAttribute
 * entries on the enum, read once into a static dictionary. A depth-first visit appends an id only
 * after its unordered dependencies, and ids not dereferenced by channel are started first, since
 * false sorts before true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo {
   internal class ParameterIdDependencyOrder : IEnumerable<ParameterId> {
      public ParameterIdDependencyOrder() => BuildOrder(new List<ParameterId>());
      private readonly List<ParameterId> orderedIds = new List<ParameterId>(parameterIdCount);
      private static readonly int parameterIdCount = Enum.GetValues(typeof(ParameterId)).Length;
      private static readonly Dictionary<ParameterId, ParameterId[]> dependencies = AttributeHelpers
                                                                                      .GetMultiFromEnumEntries<ParameterId, DependencyAttribute>()
                                                                                      .ToDictionary( entry => entry.Key, entry => entry.Value?.Select(attribute => attribute.ParameterId).ToArray());
      public static IEnumerable<ParameterId> GetDependencies(ParameterId parameterId) {
         IEnumerable<ParameterId> h = dependencies[parameterId];
         return h ?? Enumerable.Empty<ParameterId>();
      }
      private void BuildOrder(ICollection<ParameterId> visiting) {
         // The Where runs lazily, so ids already ordered as dependencies of earlier ids are
         // skipped.
         foreach (ParameterId i in ParameterIdHelpers.Defined.GroupBy(id => ParameterIdHelpers.IsDereferencedByChannel(id)).OrderBy(group => group.Key).SelectMany(group => group.AsEnumerable()).Where(IsNotOrdered)) {
            Visit(i, visiting);
         }
      }
      private void Visit(ParameterId parameterId, ICollection<ParameterId> visiting) {
         IEnumerable<ParameterId> h = GetDependencies(parameterId);
         if(h != null) {
            // The visiting collection holds the current recursion path, so meeting an id already
            // on it means a cycle.
            if(visiting.Contains(parameterId))
               throw new ApplicationException("Detected circular dependency in parameter IDs");
            visiting.Add(parameterId);
            foreach(ParameterId j in h.Where(IsNotOrdered)) Visit(j, visiting);
            visiting.Remove(parameterId);
         }
         // Adding after the recursion puts dependencies before dependents.
         orderedIds.Add(parameterId);
      }
      public IEnumerator<ParameterId> GetEnumerator() => orderedIds.GetEnumerator();
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
      private bool IsNotOrdered(ParameterId parameterId) => !orderedIds.Contains(parameterId);
   }
}
