/*
 * Shared DeviceComponentBuilder export that, after the base class has handled a device name
 * change, updates the shared package information.
 */
using System.ComponentModel.Composition;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Device component builder that passes device name changes on to the shared package information.
    /// </summary>
    [Export (typeof (DeviceComponentBuilder))]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal sealed class RegistryManagerConditionInfo : DeviceComponentBuilder
    {
        private readonly PackageInfoConditionInfo packageInfo;


        [ImportingConstructor]
        private RegistryManagerConditionInfo (PackageInfoConditionInfo packageInfo)
        {
            this.packageInfo = packageInfo;
        }

        /// <summary>
        /// The base handler runs first, so its work is finished before JoinIcon runs with no
        /// argument and HideDisk receives the renamed driver.
        /// </summary>
        protected override void HandleDeviceNameChanged (DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceNameChanged (danteDeviceDriver);

            this.packageInfo.JoinIcon();
            this.packageInfo.HideDisk (danteDeviceDriver);
        }
    }
}
