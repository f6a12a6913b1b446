/*
 * For every primary MADI port driver given, passes each imported controller that port's hosted
 * device collection once per device index, 0 then 1. The controllers come from the inherited
 * component list. Calls nest port, then index, then controller, so every controller sees index 0
 * of a port before index 1 of it.
 */
namespace BulkIO.GenericControl
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.IODevice;
    using PRIRORA.UtilsLib.Platform.Composition;

    /// <summary>
    /// Component list which implements <see cref="IConfiguresImportedControllers"/>.
    /// </summary>
    [Export(typeof(IConfiguresImportedControllers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ImportedControllerConfigurator : 
        InitComponentImporter<IControlsIndexedDevice>, 
        IConfiguresImportedControllers
    {
        /// <summary>
        /// The number of device indices processed on each port.
        /// </summary>
        private const int DeviceIndicesPerPort = 2;

        /// <inheritdoc />
        void IConfiguresImportedControllers.ConfigureImportedControllers(IEnumerable<MainDspCorePrimaryMadiPortDriver> drivers)
        {
            // An empty sequence of drivers configures nothing.
            foreach (MainDspCorePrimaryMadiPortDriver driver in drivers)
            {
                // Throws InvalidCastException if the port's host is not a DevicesHost.
                var deviceCollection = ((DevicesHost)driver.DevicesHost).HostedDevices;
                for (int i = 0; i < DeviceIndicesPerPort; i++)
                {
                    foreach (var importedController in this.Components)
                    {
                        importedController.ProcessDeviceIndexOnPort(driver, deviceCollection, i);
                    }
                }
            }
        }
    }
}
