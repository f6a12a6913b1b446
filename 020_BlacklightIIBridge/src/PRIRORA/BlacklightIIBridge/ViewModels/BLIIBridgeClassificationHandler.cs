/*
 * Registers a device classification handler for BLII Bridge devices. Its only customization is
 * supplying a BLIIBridgeViewModel whenever the base handler asks for a device view model.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.BlacklightIIBridge.ViewModels
{
    [DeviceClassification("BLII Bridge", false)]
    public sealed class BLIIBridgeClassificationHandler : DanteDeviceClassificationsHandler
    {
        public BLIIBridgeClassificationHandler()
            : base()
        {
        }

        /// <summary>
        /// Returns a fresh instance on every call.
        /// </summary>
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
        {
            return new BLIIBridgeViewModel();
        }
    }
}
