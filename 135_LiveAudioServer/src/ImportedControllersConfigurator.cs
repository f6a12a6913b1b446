namespace LiveAudioServer
{
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.RouterCard.GenericControl;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Configures imported DSP port controllers, for instance Blacklight and Dante network adapter configuration controllers and
    /// SRC stats loggers etc.
    /// </summary>
    [Export(typeof(IConfiguresImportedControllers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ImportedControllersConfigurator : IConfiguresImportedControllers
    {
        /// <summary>
        /// Controllers run in this order for each port; route names are registered after the range
        /// parameters builder.
        /// </summary>
        private readonly IControlsMadiPorts[] madiPortControllers =
            {
                new DeviceRangeParametersController.Builder(),
                new MadiConnectorRouteNames.Controller(),
                new StoreServiceOutlineAttribute.DiskStackOutlineAttribute()
            };

        /// <summary>Handles the ConfigureImportedControllers event.</summary>
        /// <param name="madiPortDrivers">The MADI port drivers to configure.</param>
        void IConfiguresImportedControllers.ConfigureImportedControllers(IEnumerable<MainDspCorePrimaryMadiPortDriver> madiPortDrivers)
        {
            // Loops port by port, so every controller finishes one driver before any controller
            // sees the next; an empty sequence does nothing.
            foreach (MainDspCorePrimaryMadiPortDriver madiPortDriver in madiPortDrivers)
                foreach (IControlsMadiPorts controlsMadiPort in madiPortControllers)
                    controlsMadiPort.ProcessPort(madiPortDriver);
        }
    }
}
