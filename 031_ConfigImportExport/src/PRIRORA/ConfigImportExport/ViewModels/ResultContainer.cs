/*
 * Pairs one path leg's InputRouteInfo, fixed at construction, with the routing query result that
 * is assigned to it later and that stays null until then.
 */
using QueryResult = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingQueryResult;

using PRIRORA.NetworkTypes;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    public class ResultContainer
    {
        private readonly InputRouteInfo m_inputRouteInfo;
        private QueryResult m_result;

        public ResultContainer(InputRouteInfo info)
        {
            m_inputRouteInfo = info;
        }

        public InputRouteInfo RouteInfo
        {
            get { return m_inputRouteInfo; }
        }

        public QueryResult RouteQueryResult
        {
            get { return m_result; }
            set { m_result = value; }
        }
    }
}
