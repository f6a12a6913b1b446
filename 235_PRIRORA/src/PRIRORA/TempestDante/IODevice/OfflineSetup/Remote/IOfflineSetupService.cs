using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Remote
{
    /// <summary>
    /// Duplex contract: clients must provide an IOfflineSetupServiceCallback implementation, which
    /// receives the collection and configuration notifications.
    /// </summary>
    [ServiceContract(Namespace = "http://PRIRORA.OfflineSetupService", Name = "OfflineSetupService",
        CallbackContract = typeof(IOfflineSetupServiceCallback))]
    public interface IOfflineSetupService 
        : ISubscribesServiceCallbacks, IKeepAlive
    {
        /// <summary>
        /// Lets a client check which contract revision the service implements before calling other
        /// operations.
        /// </summary>
        [OperationContract]
        int OfflineSetupServiceVersion();

        /// <summary>
        /// Returns the array of classification names of supported devices.
        /// </summary>
        [OperationContract]
        string[] GetSupportedDeviceClassifications();

        /// <summary>
        /// Returns a snapshot; later changes arrive through the callback's CollectionUpdated and
        /// configuration notifications, not through this array.
        /// </summary>
        [OperationContract]
        OfflineDevice[] GetOfflineDevices();

        /// <summary>
        /// Creates an <see cref="T:OfflineDevice"/>, but leaves its Name empty and ID as 0, so that
        /// is is unassigned to any particular network device.
        /// </summary>
        /// <param name="classificationName">Classification name of the device.</param>
        [OperationContract]
        OfflineDevice CreateUnassignedOfflineDevice(string classificationName);

        /// <summary>
        /// Creates an <see cref="T:OfflineDevice"/> via its input and output counts, but leaves its
        /// Name empty and ID as 0, so that is is unassigned to any particular network device.
        /// </summary>
        [OperationContract]
        OfflineDevice CreateUnassignedGenericOfflineDevice(int inputCount, int outputCount); 

        /// <summary>
        /// Creates an <see cref="T:OfflineDevice"/> using the classification name to find a matching
        /// device, assigns the name to it, and sends it to Device Manager.
        /// </summary>
        /// <param name="deviceName">The name to assign to the device.</param>
        /// <param name="classificationName">Classification name of the device.</param>
        [OperationContract]
        OfflineDevice CreateAssignedOfflineDevice(string deviceName, string classificationName);

        /// <summary>
        /// Requests the deletion of the device via its Device ID.  Note that this Device ID is
        /// supplied by the system so it can coordinate multiple users debugging and may be a
        /// higher value that what is appears within the web control panel.
        /// </summary>
        /// <param name="uid">The unique system-unique device id.</param>
        [OperationContract]
        bool DeleteOfflineDevice(ushort uid);

        /// <summary>
        /// Change the device name of the device at the given id.
        /// </summary>
        [OperationContract]
        bool ReassignOfflineDevice(ushort uid, string deviceName);

        /// <summary>
        /// Grabs the offline device via it's uid and assigns an empty string for its name.
        /// Doing this places the mapped device into an unassigned state.  The unassigned
        /// offline device remains within the list until configuration for the network device
        /// is saved, where at that time the stuff is saved with a device name that doesn't
        /// exist causing the unassigned devices to be saved to the configuration.
        /// </summary>
        [OperationContract]
        bool DeassignOfflineDevice(ushort uid);

        /// <summary>
        /// Sizes an existing generic device by its system uid; counts are unsigned here, unlike the
        /// signed counts taken by CreateUnassignedGenericOfflineDevice.
        /// </summary>
        [OperationContract]
        bool ConfigureGenericDeviceConfiguration(ushort uid, uint inputs, uint outputs);
    }
}
