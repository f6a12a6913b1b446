/*
 * Runs routing queries for manual routing and keeps a static registry of begun sessions keyed by
 * Id, so the input subjects of all of them can be read as one snapshot. Begin adds the session to
 * the registry before calling the base Begin, and End removes it before calling the base End. When
 * routes are made or unmade, the caches are refreshed with the distinct domains those routes
 * touch. Queries carry the session's grouping mode and filters, plus group names from an optional
 * specifier.
 */
using System.Linq;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Querying.Sessions
{
	using Subjects;

	public sealed class ManualRoutingQuerySession : QuerySession
	{
		private readonly ISpecifiesGroupNames groupNamesSpecifier;

		internal ManualRoutingQuerySession(
				ISessionContext context, SubjectsToDomainsMapper subjectsMapper,
				ISpecifiesGroupNames groupNamesSpecifier)
			: base(context, subjectsMapper)
		{
			PriroraAssert.Assert(context != null, "context != null");
			PriroraAssert.Assert(subjectsMapper != null, "subjectsMapper != null");
		
			this.groupNamesSpecifier = groupNamesSpecifier;
		}

		/// <summary>
		/// Guards the registry of the sessions that have begun, shared by all manual sessions.
		/// </summary>
		private static readonly object syncObj = new object();

		private static readonly Dictionary<int, ManualRoutingQuerySession> QuerySessions =
			new Dictionary<int, ManualRoutingQuerySession>();

		/// <summary>
		/// A snapshot of the subjects of every session that has begun, keyed by session id.
		/// </summary>
		internal static Dictionary<int, SubjectCollection> SessionSubjects
		{
			get
			{
				// The copy is filled under the lock and returned, so callers can iterate it
				// without holding syncObj.
				var subjectCollections = new Dictionary<int, SubjectCollection>();
				lock (syncObj)
				{
					foreach (var keyValuePair in QuerySessions)
						subjectCollections[keyValuePair.Key] = keyValuePair.Value.InputSubjects;
				}
				return subjectCollections;
			}
		}

		public override bool Begin(SubjectCollection subjects)
		{
			lock (syncObj)
			{
				// The indexer overwrites, so a second Begin with the same Id replaces the entry
				// instead of throwing.
				QuerySessions[Id] = this;
			}
			return base.Begin(subjects);
		}

		public override void End()
		{
			lock (syncObj)
			{
				QuerySessions.Remove(Id);
			}
			base.End();
		}

		protected override SubjectAndQueryResults[] RefreshResultsOnRoutesMade(IEnumerable<Route> routes)
		{
			// Distinct drops repeats, so a domain touched by two routes is passed on once.
			return UpdateResultsCaches(cache => routes.SelectMany(route => cache.UpdateRoutedDomains(route)).Distinct());
		}

		protected override SubjectAndQueryResults[] RefreshResultsOnRoutesUnmade(IEnumerable<Route> routes)
		{
			return UpdateResultsCaches(cache => routes.SelectMany(route => cache.UpdateUnroutedDomains(route)).Distinct());
		}

		protected override Query BuildQuery(QuerySubjects querySubjects)
		{
			var result = new ManualRoutablesQuery(querySubjects, Context.RoutingContext) { GroupingMode = GroupingMode };

			// With no specifier, GroupNames stays null.
			result.Filters.GroupNames = this.groupNamesSpecifier?.GroupNames.ToArray();
			result.Filters.AddressingScope = AddressingScope;
			result.Filters.LayerFilter = Context.RoutingLayers;
			result.Filters.TagFilters = TagFilters;
			// A default Signals value leaves CarriedSignals unset.
			if (Signals != default(PRIRORA.SolraLor.Signals))
			{
				result.Filters.CarriedSignals = Signals;
			}

			return result;
		}
	}
}
