namespace SolteRen.ConMon
{
    /// <summary>
    /// Provides a static interface for creating a query to retrieve device routing status
    /// </summary>
    //FNV-1011.Implementation.ConMon.Services.Device.RoutingReady.1.QueryMessage
    public sealed class RoutingReadyQueryMessageFactory
    {

    }
}
