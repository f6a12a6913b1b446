/*
 * Lists the routes currently set on the local input sub-domains, as PatchRoute values.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RecallableRouting;
using PRIRORA.UtilsLib;

namespace RecallableRouting
{
    class RouteCollector
    {
        private readonly RouteAssignmentConverter converter;

        public RouteCollector(RouteAssignmentConverter converter)
        {
            this.converter = converter;
        }

        public IEnumerable<PatchRoute> CollectRoutes()
        {
            // The query is deferred, so the domain tree is read when the result is enumerated. A
            // domain that is not an Io, has no route, or whose route source is not an Io yields
            // null and is dropped by WhereNotNull.
            return InputDomainHelper.GetInputDomains().Select( domain => {
                Io inIo = domain as Io;
                if ( inIo == null )
                    return null;

                var route = inIo.Route;
                if ( route == null )
                    return null;

                Io source = route.Source as Io;
                if ( source == null )
                    return null;

                return PatchRoute.FromRoute( route );
            }).WhereNotNull();
        }
    }
}
