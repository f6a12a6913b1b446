/*
 * Turns per-subject registry trees into SubjectAndQueryResults sequences, either by mapping each
 * pair directly or by pairing two sources on subject and keeping only the entries missing from the
 * second.
 */
using PRIRORA.Routing.Remote.Querying;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote;

namespace RoutingEngine.ClientServices
{
	internal static class ActivitySettingsRegistryTree
	{
		public static IEnumerable<SubjectAndQueryResults> UnregisterEditor(this IEnumerable<KeyValuePair<Subject, DeploymentManagerRegistryTree>> source)
		{
			return source.Select(pair => new SubjectAndQueryResults(pair.Key, pair.Value.ToArray(), pair.Value.SortStreamAndTestStream));
		}

		public static IEnumerable<SubjectAndQueryResults> InsertPane(this IEnumerable<KeyValuePair<Subject, DeploymentManagerRegistryTree>> source, IEnumerable<KeyValuePair<Subject, DeploymentManagerRegistryTree>> other)
		{
			// This is an inner join on Key, so subjects found in only one source are dropped.
			// Except also removes duplicates within the outer tree, and the sort setting comes
			// from the inner tree.
			return source.Join(other, outer => outer.Key, inner => inner.Key, (outer, inner) => new SubjectAndQueryResults(outer.Key, outer.Value.Except(inner.Value).ToArray(), inner.Value.SortStreamAndTestStream));
		}
	}
}
