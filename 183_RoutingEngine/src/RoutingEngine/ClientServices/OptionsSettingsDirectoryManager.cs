/*
 * Handles automatic-routing queries for a session. Subjects are mapped through an
 * AutoRoutingSubjectsToDomainsMapper created from the session context, and each query is an
 * AutoRoutablesQuery built with false.
 */
namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.UtilsLib;
    using PRIRORA.SolraLor.Querying;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
	using PRIRORA.RoutingEngine.ClientServices.Subjects;

	internal sealed class OptionsSettingsDirectoryManager : ComponentResolverDirectoryManager
	{
		internal OptionsSettingsDirectoryManager(ISessionContext context, int id) : base(context, id, new AutoRoutingSubjectsToDomainsMapper(context))
        {
        }

        protected override Query ResolveCommandAndReplaceDomain(QuerySubjects subjects) => new AutoRoutablesQuery(subjects, Context.RoutingContext, false);

        /// <summary>
        /// Both operations ignore the routes they are given and run ToggleDeviceAndReplaceDomain.
        /// </summary>
        internal override void TestDomainAndReplaceDomain(IList<Route> routes) => ToggleDeviceAndReplaceDomain();
        internal override void RebuildDatabaseAndReplaceDomain(IList<Route> routes) => ToggleDeviceAndReplaceDomain();

        /// <summary>
        /// This method is not expected to run. If reached, it asserts, sets nonSubjectResults to
        /// null and returns the shared static empty list, the same instance on every call and from
        /// FindStreamAndReplaceDomain.
        /// </summary>
        protected override List<SubjectAndQueryResults> NavigateFunctionAndReplaceDomain(IEnumerable<Route> routes, out List<SubjectAndQueryResults> nonSubjectResults)
		{
			PriroraAssert.Assert(false, "This shouldn't be getting called.");
			nonSubjectResults = null;
			return emptyResults;
		}

		protected override List<SubjectAndQueryResults> FindStreamAndReplaceDomain(IEnumerable<Route> routes, out List<SubjectAndQueryResults> nonSubjectResults)
		{
			PriroraAssert.Assert(false, "This shouldn't be getting called.");
			nonSubjectResults = null;
			return emptyResults;
		}

		private static readonly List<SubjectAndQueryResults> emptyResults = new List<SubjectAndQueryResults>();
	}
}
