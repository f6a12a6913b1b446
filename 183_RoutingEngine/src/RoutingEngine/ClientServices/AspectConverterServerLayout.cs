using PRIRORA.NetworkUtils;
using PRIRORA.Routing.Remote;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Common base of the routing services that hand out query sessions.
    /// </summary>
    public abstract class AspectConverterServerLayout : ConnectionDictionaryServerLayout<DatabaseScopeServerLayout>, Routing.Remote.MemoryStackServerLayout, IService, IKeepAlive
    {
    }
}
