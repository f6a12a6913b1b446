/*
 * Lets every imported indexed-device controller configure each device slot on each primary MADI
 * port. For each port driver it fetches the hosted device collection once, then for slots 0 and 1
 * calls every imported component with the port, that collection and the slot index. The shared
 * export gives all users one instance.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.BulkIO.GenericControl
{
    [Export(typeof(IConfiguresImportedControllers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RegistryEditor : InitComponentImporter<IControlsIndexedDevice>, IConfiguresImportedControllers
    {
        /// <summary>
        /// Each port is treated as hosting exactly this many device slots, numbered from zero.
        /// </summary>
        private const int DevicesPerPort = 2;

        public RegistryEditor()
        {
        }

        void IConfiguresImportedControllers.ConfigureImportedControllers(IEnumerable<MainDspCorePrimaryMadiPortDriver> portDrivers)
        {
            foreach (MainDspCorePrimaryMadiPortDriver portDriver in portDrivers)
            {
                // The direct cast requires the port's host to be a DevicesHost and throws
                // InvalidCastException otherwise.
                DeviceCollection hostedDevices = ((DevicesHost)portDriver.DevicesHost).HostedDevices;
                for (int index = 0; index < DevicesPerPort; index++)
                {
                    // For each slot, every imported component runs before the next slot begins.
                    foreach (IControlsIndexedDevice indexedDevice in Components)
                    {
                        indexedDevice.ProcessDeviceIndexOnPort(portDriver, hostedDevices, index);
                    }
                }
            }
        }
    }
}
