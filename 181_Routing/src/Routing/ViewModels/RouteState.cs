/*
 * Lists three route states: not routed, pending and routed.
 */
namespace Routing.ViewModels
{

    public enum RouteState
    {
        NotRouted,
        Pending,
        Routed
    }
}
