using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.LiveDanteExpansion.ViewModels
{
    /// <summary>
    /// Pairs this handler with the "Live Dante Expansion" device classification (the driver's), so a
    /// discovered expansion gets a LiveDanteExpansionViewModel in the Dante I/O setup.
    /// </summary>
    [DeviceClassification(Constants.Title, false)]
    public sealed class LiveDanteExpansionClassificationHandler : DanteDeviceClassificationsHandler
    {
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
        {
            return new LiveDanteExpansionViewModel();
        }
    }
}
