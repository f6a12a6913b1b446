/*
 * Maps the "XL Bridge" device classification to its view model: the base handler calls the
 * overridden factory to obtain an XLightBridgeViewModel.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;

namespace PRIRORA.XLightBridge.ViewModels
{
    [DeviceClassification("XL Bridge")]
    public sealed class XLightBridgeClassificationHandler : DanteDeviceClassificationsHandler
    {
        /// <summary>
        /// Returns a new instance on each call.
        /// </summary>
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
        {
            return new XLightBridgeViewModel();
        }
    }
}
