using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// MEF component with dependencies on MEF components that are used to construct devices.
    /// </summary>
    /// <remarks>
    /// <see cref="DeviceComponentBuilder"/> defines DeviceNameChanged, which this class publishes.
    /// That event is defined in Logic, where a MEF SharedPartPolicy isn't applied, which would hamper the implementation.
    /// By giving this class a MEF shared part policy, events on this class will remain two-way synchronized in the MEF World because the object instance will be shared.
    /// </remarks>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (DeviceComponentBuilder))]
    internal sealed class DanteDeviceComponentBuilder : DeviceComponentBuilder
    {
        private readonly ActivitySetMemoryResolver browsedDeviceList;

        [ImportingConstructor]
        private DanteDeviceComponentBuilder(ActivitySetMemoryResolver browsedDeviceList)
        {
            this.browsedDeviceList = browsedDeviceList;
        }

        /// <summary>
        /// Base handling runs first, then the browsed list is refreshed so the renamed driver is
        /// shown under its new name.
        /// </summary>
        protected override void HandleDeviceNameChanged(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceNameChanged(danteDeviceDriver);
            browsedDeviceList.FreeNetwork();
            browsedDeviceList.ShowPackage(danteDeviceDriver);
        }
    }
}
