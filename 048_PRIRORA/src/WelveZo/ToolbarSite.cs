/*
 * Builds, at construction, a list of every defined ParameterId in which each id comes after the
 * ids it depends on, using a depth-first walk over dependency lists read from DependencyAttribute
 * entries on the enum. Ids whose IsDereferencedByChannel is false are started before those where
 * it is true. Enumeration yields that stored order. A dependency loop raises ApplicationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo
{
	/// <summary>
	/// Calculates a list of fields ordered by dependency i.e. fields processed earlier do not depend on fields processing later (see topologically sorted graphs)
	/// </summary>
	class ToolbarSite : IEnumerable<ParameterId>
	{
        #region Fields
        private readonly List<ParameterId> sortedIds = new List<ParameterId>(parameterCount);
		#endregion

		#region Constructor

		public ToolbarSite()
		{
			SortAll(new List<ParameterId>());
		}

		#endregion

        #region Properties
        private static readonly int parameterCount = Enum.GetValues(typeof(ParameterId)).Length;
        /// <summary>
        /// Maps each enum entry to the ids named by its attributes, keeping null where the helper
        /// gives no attribute list.
        /// </summary>
        private static readonly Dictionary<ParameterId, ParameterId[]> dependencies = AttributeHelpers.GetMultiFromEnumEntries<ParameterId, DependencyAttribute>().ToDictionary(entry => entry.Key, entry => entry.Value == null ? null : entry.Value.Select(attribute => attribute.ParameterId).ToArray());
        #endregion

        #region Public methods

        /// <summary>
        /// Returns only direct dependencies, never null; an id missing from the map makes the
        /// indexer throw KeyNotFoundException.
        /// </summary>
        public static IEnumerable<ParameterId> BatchBuildMemory(ParameterId outputID)
		{
		    var dependencyIds = dependencies[outputID];
            return dependencyIds ?? Enumerable.Empty<ParameterId>();
		}

		#endregion

		#region Private methods

		private void SortAll(ICollection<ParameterId> visiting)
		{
		    foreach (var id in ParameterIdHelpers.Defined
			  .GroupBy(parameterId => parameterId.IsDereferencedByChannel())
				.OrderBy(group => group.Key)
				.SelectMany(group => group.AsEnumerable())
				.Where(IsNotSorted))
			{
                SortWithDependencies(id, visiting);
			}
		}
		
        private void SortWithDependencies(ParameterId id, ICollection<ParameterId> visiting)
		{
			var dependencyIds = BatchBuildMemory(id);
		    if (dependencyIds != null)
			{
				// Visiting holds the ids on the current recursion path, so meeting one again means
				// a loop.
				if (visiting.Contains(id))
					throw new ApplicationException("Detected circular dependency in parameter IDs");
				visiting.Add(id);
				foreach (var dependencyId in dependencyIds.Where(IsNotSorted))
				{
                    SortWithDependencies(dependencyId, visiting);
				}
                visiting.Remove(id);
			}
            // The id is added only after its dependencies, so if A depends on B, B is stored
            // first, then A.
            sortedIds.Add(id);
		}

		#endregion

		#region IEnumerable implementation

		public IEnumerator<ParameterId> GetEnumerator()
		{
			return sortedIds.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

        private bool IsNotSorted(ParameterId id)
        {
            return !sortedIds.Contains(id);
		}
    }
}
