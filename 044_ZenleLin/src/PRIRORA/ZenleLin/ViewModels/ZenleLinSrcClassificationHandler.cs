using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
namespace PRIRORA.ZenleLin.ViewModels
{
    /// <summary>
    /// This string, including its spaces, must match the one on ZenleLinSrcViewModel to map to the
    /// same device type.
    /// </summary>
    [DeviceClassification("ZenleLin SRC", false)]
    public sealed class ZenleLinSrcClassificationHandler : DanteDeviceClassificationsHandler
    {
        /// <summary>
        /// Returns a new instance on every call, so devices never share a view model.
        /// </summary>
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel() { return new ZenleLinSrcViewModel(); }
    }
}
