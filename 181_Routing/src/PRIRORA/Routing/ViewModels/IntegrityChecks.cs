namespace PRIRORA.Routing.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;

	public static class IntegrityChecks
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("PRIRORA.Routing.ViewModels.IntegrityChecks", SourceLevels.Warning);

		/// <summary>
		/// Performs a series of integrity checks on the collection.
		/// </summary>
		/// <remarks>
		/// A <see cref="TraceEventType.Warning" /> event is traced and an <see cref="InvalidOperationException" /> is thrown if any errors are discovered.
		/// </remarks>
		public static void Perform(ObservableCollection<RoutingQueryResultViewModel> collection)
		{
			// Handles a null value, and an edge case where the collection is empty.
			if (collection == null || collection.Count == 0) { return; }
			RoutingQueryResultViewModel duplicate;
			// Check for a duplicate entry.
			if (ContainsDuplicate(collection, out duplicate))
			{
				var message = string.Format("ContainsDuplicate - The collection contains duplicate item {0}.",
												duplicate?.MostNestedWrappedQueryResult.ToString() ?? "null");
				((TraceSource)trace).TraceEvent(TraceEventType.Warning, 0, message);
				// Duplicates are an error condition, not just logged: the caller gets the
				// exception once the warning has been traced.
				throw new InvalidOperationException(message);
			}
		}

		/// <summary>
		/// Returns true if there are duplicates amongst any of the items in the collection
		/// determined by the equality operator.
		/// </summary>
		private static bool ContainsDuplicate(IEnumerable<RoutingQueryResultViewModel> items, out RoutingQueryResultViewModel duplicate)
		{
			// Duplicates are found through the item type's Equals and GetHashCode, so the meaning
			// of "duplicate" depends on how that type defines equality.
			var seen = new HashSet<RoutingQueryResultViewModel>();
			duplicate = null;
			foreach (var item in items)
			{
				if (!seen.Add(item))
				{
					// Stops at the first repeat; only that item is reported.
					duplicate = item; return true;
				}
			}
			return false;
		}
	}
}
