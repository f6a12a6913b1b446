/*
 * A shared, exported part that, for every primary port driver it is given, hands that port's
 * hosted devices to each imported controller once for each of the two port indexes. The
 * controllers come from Components on the base importer, so every controller sees every port at
 * indexes 0 and 1.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunction;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.BulkIO.GenericControl
{
    [Export(typeof(IConfiguresImportedControllers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ImageEventArgs : InitComponentImporter<IControlsIndexedDevice>, IConfiguresImportedControllers
    {
        void IConfiguresImportedControllers.ConfigureImportedControllers(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
        {
            foreach (MainDspCorePrimaryMadiPortDriver port in ports)
            {
                // The port's host must be a DevicesHost; any other type throws
                // InvalidCastException here.
                var hostedDevices = ((DevicesHost)port.DevicesHost).HostedDevices;

                // With 3 ports and 4 controllers this makes 3 × 2 × 4 = 24 calls.
                for (int portIndex = 0; portIndex < 2; portIndex++)
                {
                    foreach (IControlsIndexedDevice controller in Components)
                    {
                        controller.ProcessDeviceIndexOnPort(port, hostedDevices, portIndex);
                    }
                }
            }
        }

        private const int PortsPerDriver = 2;
    }
} // namespace PRIRORA.BulkIO.GenericControl
