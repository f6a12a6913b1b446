/*
 * Ties the ANI22 device classification to a Dante handler whose only change is the factory
 * override, which returns a new ANI22_ViewModel on every call.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.ANI22.ViewModels
{
    /// <summary>
    /// Classification handler for the ANI22 device.
    /// </summary>
    [DeviceClassification( "ANI22", false )]
    public sealed class ANI22_ClassificationHandler :
        DanteDeviceClassificationsHandler
    {
        public ANI22_ClassificationHandler ()
            : base()
        {}

        protected override DanteDeviceViewModel BuildDanteDeviceViewModel () => new ANI22_ViewModel();
    }
}
