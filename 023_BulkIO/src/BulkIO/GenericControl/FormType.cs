/*
 * Exported as a shared ConnectionEditor, for each primary MADI port driver it takes the device
 * collection hosted by the driver's DevicesHost. It then calls every imported
 * IControlsIndexedDevice component for each reserved device index on that port.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace BulkIO.GenericControl
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ConnectionEditor))]
    internal class FormType : InitComponentImporter<IControlsIndexedDevice>, ConnectionEditor
    {
        //Indexes 0 and 1 are reserved for reserved devices
        private const int firstVariableIndex = 2;

        void ConnectionEditor.ChangeAndClearServer(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
        {
            foreach (MainDspCorePrimaryMadiPortDriver driver in ports)
            {
                // The cast fails with InvalidCastException if the driver's host is not a
                // DevicesHost.
                DeviceCollection devices = ((DevicesHost)driver.DevicesHost).HostedDevices;
                // With firstVariableIndex = 2 this visits only indexes 0 and 1, so indexes from 2
                // upward are never passed to components.
                for (int index = 0; index < firstVariableIndex; index++)
                {
                    foreach (IControlsIndexedDevice feature in Components)
                    {
                        feature.ProcessDeviceIndexOnPort(driver, devices, index);
                    }
                }
            }
        }
    }
}
