/*
 * Shared component builder that extends the base handling of a device name change. After the base
 * handling runs, it calls RebuildDisk on the ConMon device registry and then SelectToolbox with
 * the renamed driver. The registry is taken once, at construction, from the imported
 * ConMonServices, so every change is applied to that same registry instance.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System.ComponentModel.Composition;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (DeviceComponentBuilder))]
    internal sealed class DeviceNameChangedComponentBuilder : DeviceComponentBuilder
    {
        #region Fields

        private readonly SolutionOptionsGroupAttribute deviceRegistry;

        #endregion

        [ImportingConstructor]
        private DeviceNameChangedComponentBuilder(ConMonServices conMonServices)
        {
            deviceRegistry = conMonServices.DeviceRegistry;
        }

        #region DeviceComponentBuilder Members

        protected override void HandleDeviceNameChanged(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceNameChanged(danteDeviceDriver);

            deviceRegistry.RebuildDisk();
            deviceRegistry.SelectToolbox(danteDeviceDriver);
        }

        #endregion
    }
}
