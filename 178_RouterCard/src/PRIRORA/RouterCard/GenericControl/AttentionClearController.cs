using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;


namespace PRIRORA.RouterCard.GenericControl
{
    /// <summary>
    /// Creates an attention clear controller for each indexed device on a primary port.
    /// </summary>
    [Export(typeof(IControlsIndexedDevice))]
    class AttentionClearController : IControlsIndexedDevice
    {
        #region Constructors

        public AttentionClearController()
        {
        }

        /// <summary>
        /// The new controller is not stored here; it stays alive through the event handlers it
        /// registers on the device collection and through its registration with the global clear
        /// function.
        /// </summary>
        void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver primaryPort, DeviceCollection port, int deviceIndex)
        {
            new AttentionClear(primaryPort, port, deviceIndex);
        }
        #endregion
    }
}
