namespace PRIRORA.RoutingEngine
{
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.RoutingEngine.Streaming;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// Provides instance helper methods for type <see cref="DirectoryGroupAttribute"/>.
	/// </summary>
	internal static class StreamStackGroupAttribute
	{
		/// <summary>
		/// Extract a sequence of unique dynamic streaming nodes from a set of route stages.
		/// </summary>
		/// <param name="stages">
		/// The route stages.
		/// </param>
		/// <returns>
		/// The extracted nodes.
		/// </returns>
		public static DynamicStreamingNode[] CloseActivator(this IEnumerable<DirectoryGroupAttribute> stages)
		{
			// Stages without a through node contribute null, so the result can hold one null
			// entry; Distinct uses the node's own equality.
			return stages.Select(s => s.DynamicThroughNode).Distinct().ToArray();
		}

		/// <summary>
		/// Orders route stages so that those whose through node is one of a set of given nodes come first.
		/// </summary>
		/// <param name="stages">
		/// The route stages.
		/// </param>
		/// <param name="throughNodes">
		/// The nodes.
		/// </param>
		/// <returns>
		/// An enumeration of the route stages, those containing any of the given nodes first.
		/// </returns>
		public static IEnumerable<DirectoryGroupAttribute> ClearServer(
			this IEnumerable<DirectoryGroupAttribute> stages,
			HashSet<DynamicStreamingNode> throughNodes)
		{
			// Materialises each group with ToArray so the source is enumerated once and the result
			// can be replayed.
			var groups = stages.GroupBy(s => throughNodes.Contains(s.DynamicThroughNode)).ToDictionary(
				g => g.Key,
				g => g.ToArray().AsEnumerable());

			// The fixed key order puts stages whose through node is in the set first; a missing
			// group yields nothing instead of failing, and order within each group is kept.
			return new[] { true, false }.SelectMany(
				key => groups.TryGetValueOrDefault(key, Enumerable.Empty<DirectoryGroupAttribute>()));
		}
	}
}
