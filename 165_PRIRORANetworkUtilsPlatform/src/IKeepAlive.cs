using System.Linq;
using System.ServiceModel;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// A service contract for keeping a WCF connection alive
    /// </summary>
    [ServiceContract]
    public interface IKeepAlive
    {
        /// <summary>
        /// Get the KeepAlive interface version from the service.
        /// </summary>
        /// <returns>The service's KeepAlive version.</returns>
        [OperationContract]
        int KeepAliveVersion();

        /// <summary>
        /// Keep alive
        /// </summary>
        /// <param name="message">
        /// The message should be null or empty, or containt words that are intended to comment on the operation/request.
        /// The recipient of this message may log or parse it.
        /// </param>
        /// <returns>Whatever should be sent as comment back.  It isn't parsed, and may be logged.</returns>
        [OperationContract]
        string KeepAlive(string message);

        /// <summary>
        /// Keep alive
        /// </summary>
        /// <param name="message">
        /// The message should be null or empty, or containt words that are intended to comment on the operation/request.
        /// The recipient of this message may log or parse it.
        /// </param>

        [OperationContract(IsOneWay = true)]
        void OneWayKeepAlive(string message);
    }
}
