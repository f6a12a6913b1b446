using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.ViewModel.Routing
{
    /// <summary>
    /// Gives the on-screen label of a routing point.
    /// </summary>
    public interface IProvidesRoutingPointLabel
    {
        string CreateLabel(RoutingPoint routingPoint);
    }
}
