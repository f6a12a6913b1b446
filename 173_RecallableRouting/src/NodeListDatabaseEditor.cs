/*
 * Builds a map from each domain listed by StreamSettingsDatabaseEditor to its first route in the
 * Router. That map is passed to the store, which produces the LineScopeDatabaseEditor entries.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;

namespace RecallableRouting
{
	internal class NodeListDatabaseEditor
	{
		private readonly BookmarkTokenDatabaseEditor store;
		
		public const string firstLog = "Patching.csv";

		public NodeListDatabaseEditor(BookmarkTokenDatabaseEditor store)
		{
			this.store = store;
		}

		/// <returns>PortPairs with local values as IE, radio values as other values</returns>
		public IEnumerable<LineScopeDatabaseEditor> EnableQueue()
		{
			// ToDictionary throws if the same Domain appears twice, and domains with no route map
			// to null.
			Dictionary<Domain, Route> routesByDomain = StreamSettingsDatabaseEditor.BatchBuildMemory().ToDictionary(a => a, GetFirstRoute);

			return store.BatchBuildMemory(routesByDomain);
		}

		private Route GetFirstRoute(Domain domain)
		{
			return Router.Instance.Routes.GetRoutesToOrFrom(domain.Address).FirstOrDefault();
		}
	}
}
