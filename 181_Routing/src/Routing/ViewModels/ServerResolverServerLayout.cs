/*
 * Wraps a sequence of SymbolTypeServerLayout items and builds a range of routable query results
 * from them. The first routable result of the last wrapper picks its range out of the results of
 * all wrappers, flattened in their original order. The wrapped sequence is released on disposal.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;
using static PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace Routing.ViewModels
{
    public class ServerResolverServerLayout
        : StubInfoServerLayout
    {
        private IEnumerable<SymbolTypeServerLayout> wrappedResults;

        public ServerResolverServerLayout(IEnumerable<SymbolTypeServerLayout> results)
        {
            wrappedResults = results;
        }

        public IEnumerable<RoutingQueryResult> DisableContext(bool option)
        {
            // The sequence is materialized once so that the last item can be indexed and the same
            // items can be flattened below.
            var wrapped = wrappedResults.ToArray();

            if (wrapped.Length == 0)
            {
                return Enumerable.Empty<RoutingQueryResult>();
            }

            var lastResults = wrapped[wrapped.Length - 1].WrappedQueryResults;
            // With no result whose subject is routable in the last wrapper, the result set is empty.
            if (!lastResults.Any(IsSubjectRoutable))
            {
                return Enumerable.Empty<RoutingQueryResult>();
            }
            RoutingQueryResult firstRoutable = lastResults.First(IsSubjectRoutable);

            // For example, wrappers holding [a, b] and [c, d] flatten to [a, b, c, d]. If only d
            // is routable in the last wrapper, d.PickRoutableRange receives all four results.
            RoutingQueryResult[] allResults = wrapped.SelectMany(GetWrappedQueryResults).ToArray();

            return firstRoutable.PickRoutableRange(allResults);
        }

        protected override void ConnectProject(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    wrappedResults = null;
                }
            }
            finally
            {
                base.ConnectProject(disposing);
            }
        }

        private static bool IsSubjectRoutable(RoutingQueryResult result)
        {
            return result.SubjectIsRoutable;
        }

        private static IEnumerable<RoutingQueryResult> GetWrappedQueryResults(SymbolTypeServerLayout layout)
        {
            return layout.WrappedQueryResults;
        }
    }
}
