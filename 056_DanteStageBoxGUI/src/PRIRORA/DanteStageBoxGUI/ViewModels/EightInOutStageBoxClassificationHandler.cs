/*
 * Builds the view model for devices classified as "8 I/O Dante Stage Box".
 */
namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    using System;

    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TempestDante.IODevice.ViewModels;

    [DeviceClassification("8 I/O Dante Stage Box", false)]
    public class EightInOutStageBoxClassificationHandler : DanteDeviceClassificationsHandler
    {
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
        {
            try
            {
                return new EightInOutStageBoxViewModel();
            }
            catch (Exception e)
            {
                // Any construction failure is logged with the exception, and null is returned, so
                // the caller gets null rather than an exception.
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to create 8 IO stage box VM: {0}", e);
                return null;
            }
        }
    }
}
