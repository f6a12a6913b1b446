/*
 * Exported as a single shared ToolbarLayout, it hands each imported IControlsIndexedDevice
 * component every port together with that port's hosted devices and a device index.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.UtilsLib.Composition;
using Functions = PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice;

namespace BulkIO.GenericControl
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ToolbarLayout))]
    internal class FormScope : InitComponentImporter<IControlsIndexedDevice>, ToolbarLayout
    {
        /// <summary>
        /// Each port is treated as having exactly device indices 0 and 1.
        /// </summary>
        private const int DeviceIndicesPerPort = 2;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormScope" /> class.
        /// </summary>
        public FormScope()
        {
        }

        void ToolbarLayout.RemoveDockingPane(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
        {
            foreach (var port in ports)
            {
                // The cast requires the port's DevicesHost to be a DevicesHost instance; any other
                // implementation throws InvalidCastException.
                var hostedDevices = ((DevicesHost)port.DevicesHost).HostedDevices;
                for (var i = 0; i < DeviceIndicesPerPort; ++i)
                {
                    foreach (IControlsIndexedDevice component in Components)
                    {
                        // For example, two ports and three components give twelve calls.
                        component.ProcessDeviceIndexOnPort(port, hostedDevices, i);
                    }
                }
            }
        }
    }
}
