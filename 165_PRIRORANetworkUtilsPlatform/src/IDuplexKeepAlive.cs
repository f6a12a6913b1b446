using System.ServiceModel;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// A service contract for keeping a duplex WCF connection alive: the keep-alive operations
    /// of <see cref="IKeepAlive"/>, inherited by duplex service contracts whose callbacks keep alive too.
    /// </summary>
    [ServiceContract]
    public interface IDuplexKeepAlive : IKeepAlive
    {
    }
}
