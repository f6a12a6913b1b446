/*
 * A query session for auto-routable items. It maps subjects with
 * AutoRoutingSubjectsToDomainsMapper and answers each query with an AutoRoutablesQuery over the
 * session's routing context.
 */
using System.Collections.Generic;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Querying.Sessions
{
      public sealed class AutoRouteQuerySession : QuerySession
      {
            internal AutoRouteQuerySession(ISessionContext context)
                  : base(context, new AutoRoutingSubjectsToDomainsMapper(context))
            {
            }

            protected override Query BuildQuery(QuerySubjects querySubjects)
            {
                  return new AutoRoutablesQuery(querySubjects, Context.RoutingContext, false, true);
            }

            internal override void SubscribeResultsRefreshedOnRouteAddedToQuerySubjectMapperRoutes(IEnumerable<Route> addedRoutes)
            {
                  // On either route change notification the session unsubscribes from the query
                  // subjects mapper, so route additions and removals do not refresh its results
                  // through these overrides.
                  UnsubscribeFromQuerySubjectsMapper();
            }

            internal override void SubscribeResultsRefreshedOnRouteRemovedFromQuerySubjectMapperRoutes(IEnumerable<Route> addedRoutes)
            {
                  UnsubscribeFromQuerySubjectsMapper();
            }

            protected override SubjectAndQueryResults[] RefreshResultsOnRoutesMade(IEnumerable<Route> routes)
            {
                  // Reaching either refresh override trips the assert; the empty array after it
                  // still gives callers a non-null result if execution continues.
                  PriroraAssert.Assert(false, "This shouldn't be getting called.");
                  return new SubjectAndQueryResults[0];
            }

            protected override SubjectAndQueryResults[] RefreshResultsOnRoutesUnmade(IEnumerable<Route> routes)
            {
                  PriroraAssert.Assert(false, "This shouldn't be getting called.");
                  return new SubjectAndQueryResults[0];
            }
      }
}
