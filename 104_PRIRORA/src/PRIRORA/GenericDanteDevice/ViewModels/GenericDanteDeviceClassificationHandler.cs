/*
 * Supplies the view model for devices classified as Generic by overriding the base handler's
 * factory method to build a GenericDanteDeviceViewModel.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.GenericDanteDevice.ViewModels
{
    [DeviceClassification("Generic", false)]
    public class GenericDanteDeviceClassificationHandler:DanteDeviceClassificationsHandler
    {
        public GenericDanteDeviceClassificationHandler()
            {
            }

        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
            {
            try
                {
                return new GenericDanteDeviceViewModel();
                }
            catch (Exception e)
                {
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to create Generic Device VM: {0}", e);

                // A null result stands for a failed construction; the exception is traced but not
                // rethrown, so the caller receives no view model.
                return null;
                }
            }
        }
    }
