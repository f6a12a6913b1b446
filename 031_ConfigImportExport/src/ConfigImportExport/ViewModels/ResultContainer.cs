/*
 * Holds one route leg's input info together with the routing query result that
 * QueryManagerViewModel later assigns to it by position.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote.Querying;

namespace ConfigImportExport.ViewModels
{
    public class ResultContainer
    {
        private readonly InputRouteInfo inputRouteInfo;
        private RoutingQueryResult routeQueryResult;

        public ResultContainer(InputRouteInfo info)
        {
            this.inputRouteInfo = info;
        }

        public InputRouteInfo RouteInfo
        {
            get { return this.inputRouteInfo; }
        }

        public RoutingQueryResult RouteQueryResult
        {
            get { return this.routeQueryResult; }
            set { this.routeQueryResult = value; }
        }
    }
}
