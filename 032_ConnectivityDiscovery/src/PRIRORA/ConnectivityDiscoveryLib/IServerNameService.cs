using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// WCF contract that clients query to identify a server before connecting. The namespace string
    /// is part of the wire contract, so changing it breaks compatibility with existing clients and
    /// servers.
    /// </summary>
    [ServiceContract(Namespace = "http://PRIRORA.AssignerService")]
    public interface IServerNameService : IKeepAlive
    {
        /// <summary>
        /// Return device name
        /// </summary>
        [OperationContract]
        string GetName();

        /// <summary>
        /// Return device model
        /// </summary>
        [OperationContract]
        Model GetModel();

        /// <summary>
        /// Return control software version
        /// </summary>
        [OperationContract]
        string GetControlSoftwareVersion();

        /// <summary>
        /// Return connection protocol major version, used to determine whether clients and server versions can communicate
        /// </summary>
        [OperationContract]
        int GetConnectionProtcolMajorVersion();

        /// <summary>
        /// Return connection protocol minor version, used to determine whether clients and server versions can communicate
        /// </summary>
        [OperationContract]
        int GetConnectionProtcolMinorVersion();

        /// <summary>
        /// optionally hide from display
        /// </summary>
        [OperationContract]
        bool GetHideFromUser();
    }
}
