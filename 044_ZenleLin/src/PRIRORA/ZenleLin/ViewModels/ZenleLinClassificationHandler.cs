using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
namespace PRIRORA.ZenleLin.ViewModels
{
    /// <summary>
    /// The classification string must match the one on ZenleLinViewModel so the handler and the view
    /// model refer to the same device type.
    /// </summary>
    [DeviceClassification("ZenleLin", false)]
    public sealed class ZenleLinClassificationHandler : DanteDeviceClassificationsHandler
    {
        /// <summary>
        /// Returns a new instance on every call, so each discovered device gets its own view model
        /// tree.
        /// </summary>
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel() { return new ZenleLinViewModel(); }
    }
}
