using System.Collections.Generic;
using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.NetworkDatabaseLib {
    /// <summary>
    /// Different ways we're doing a discovery pass.
    /// </summary>
    public enum DiscoveryPassType {
        /// <summary>
        /// Just to make sure we always give a valid value.
        /// </summary>
        Unknown,

        /// <summary>
        /// Contact local endpoints first and report ASAP.
        /// </summary>
        Local,

        /// <summary>
        /// Discover all the other endpoint using multicast/zeroconf
        /// and report on network.
        /// </summary>
        Network
    }

    /// <summary>
    /// All components should implement this interface so that it's possible to
    /// query information that is common to all components.
    /// </summary>
    [ServiceContract(Namespace = "http://PRIRORA.InformationService")]
    public interface IInformationService : IKeepAlive {
        /// <summary>
        /// Version of the interface.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        int InformationVersion();

        /// <summary>
        /// The name of the machine hosting the component.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string MachineName();

        /// <summary>
        /// The IP address of the machine hosting the component.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string IpAddress();

        /// <summary>
        /// The type of NetworkComponent that's hosting this IInformationService service.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string ComponentType();

        /// <summary>
        /// The IServices that are available.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        List<ServiceInformation> AvailableServices();

        /// <summary>
        /// User name currently logged on.
        /// </summary>
        [OperationContract]
        string UserName();

        /// <summary>
        /// Network name
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string NetworkGroup();

        /// <summary>
        /// Network index
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        int NetworkIndex();

        /// <summary>
        /// Gets if this machines is part of the main control surface.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        bool PartOfMainControlSurface();

        /// <summary>
        /// The object's assembly software version.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string SoftwareVersion();

        /// <summary>
        /// The rank.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string MachineRank();

        /// <summary>
        /// Called by an IInformation to find out if this machine knows about the machine and component that this IInformation is running on.
        /// </summary>
        /// <param name="machineIp"></param>
        /// <param name="componentType"></param>
        /// <returns></returns>
        [OperationContract]
        bool KnowsAboutThisMachineAndComponent(string machineIp, string componentType);

        /// <summary>
        /// Called when we log with a URI we haven't registered.
        /// </summary>
        /// <param name="iInformationUri"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        [OperationContract]
        bool LearnAboutUs(string iInformationUri, string reason);
    }

    /// <summary>
    /// Rank of machine in multi-machine system.
    /// </summary>
    public enum MachineRank {
        /// <summary>
        /// Can be used to check is rank was unset.
        /// </summary>
        Unknown,

        /// <summary>
        /// Only used in dual-machine systems - e.g. broadcast FPP + LFPP. This is the "main" FPP.
        /// </summary>
        Main,

        /// <summary>
        /// Only used in dual-machine FPP systems. In >= FPP v4.3 this is a "shadow" FPP.
        /// </summary>
        Backup,

        /// <summary>
        /// Used in FPP systems - e.g. XSite Core LFPP + XSite Data LFPP.
        /// </summary>
        Member,

        /// <summary>
        /// Used for single machine systems - e.g. monostation.
        /// </summary>
        StandAlone
    }
}
