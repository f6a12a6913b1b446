using PRIRORA.IODevice;

namespace PRIRORA.BulkIO.GenericControl
{
    /// <summary>
    /// For devices that connect to a <see cref="PrimaryMadiPortDriver"/>, forcing their creation is
    /// handled by the <see cref="PrimaryMadiPortDriver"/>. This interface will allow the port's
    /// <see cref="DeviceCollection">DeviceCollection</see> class to inform the controller of an interest, giving the controller
    /// the opportunity to respond and configure itself correctly.
    /// </summary>
    public interface IControlsIndexedDevice
    {
        /// <summary>
        /// Called by the port's device collection when it takes interest in a device index, so the
        /// controller can configure itself for that device.
        /// </summary>
        void ProcessDeviceIndexOnPort(PrimaryMadiPortDriver primaryMadiPortDriver, DeviceCollection deviceCollection,
                                      int deviceIndex);
    }
}
