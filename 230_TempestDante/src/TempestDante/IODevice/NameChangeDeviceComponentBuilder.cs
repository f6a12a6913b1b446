/*
 * Device component builder that reacts to a device name change. After the base handling, it calls
 * DetachBitmap and then DisconnectImage with the renamed driver on the injected
 * ContextSetStubLoader.
 */
using PRIRORA.TempestDante.IODevice;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice
{
#pragma warning disable 618 // Deprecated methods are still overridden
    [Export(typeof(PRIRORA.TempestDante.IODevice.Construction.DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NameChangeDeviceComponentBuilder : PRIRORA.TempestDante.IODevice.Construction.DeviceComponentBuilder
#pragma warning restore 618
    {
        private readonly ContextSetStubLoader deviceNameChangeHandler;

        [ImportingConstructor]
        private NameChangeDeviceComponentBuilder(ContextSetStubLoader deviceNameChangeHandler)
        {
            this.deviceNameChangeHandler = deviceNameChangeHandler;
        }

#pragma warning disable 618
        protected override void HandleDeviceNameChanged(PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
#pragma warning restore 618
        {
            // The base handling runs before the handler's two calls, and DetachBitmap always
            // precedes DisconnectImage; keep this order when changing the method.
            base.HandleDeviceNameChanged(danteDeviceDriver);
            deviceNameChangeHandler.DetachBitmap();
            deviceNameChangeHandler.DisconnectImage(danteDeviceDriver);
        }
    }
}
