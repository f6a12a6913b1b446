namespace PRIRORA.TempestDante.IODevice
{
    using System.ComponentModel.Composition;

    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    /// <summary>
    /// A device component builder that adds device drivers to the Dante environment when their names change.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class ConditionProviderConditionSet : DeviceComponentBuilder
    {
        /// <summary>
        /// Taken from the shared directory options at import, so every driver is added to the same
        /// environment instance.
        /// </summary>
        private readonly OptionsTableConditionSet environment;

        [ImportingConstructor]
        private ConditionProviderConditionSet(DirectoryOptionsConditionSet directoryOptions)
        {
            this.environment = directoryOptions.FindServer;
        }

        /// <summary>
        /// Handles the Device Name changed event.
        /// </summary>
        /// <param name="deviceDriver">The device driver.</param>
        protected override void HandleDeviceNameChanged(DanteDeviceDriver deviceDriver)
        {
            // The base handler runs first, so any work it does on the renamed driver is complete
            // before the environment sees it.
            base.HandleDeviceNameChanged(deviceDriver);

            // AttachResource is called before AddAspect on every name change, and this order is
            // kept for each driver added.
            this.environment.AttachResource();
            this.environment.AddAspect(deviceDriver);
        }
    }
}
