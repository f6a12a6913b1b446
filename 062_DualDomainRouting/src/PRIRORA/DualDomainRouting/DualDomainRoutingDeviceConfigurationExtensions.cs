namespace PRIRORA.DualDomainRouting
{
    using global::DualDomainRouting;
    using SolraLor.Domains;
    using PRIRORA.UtilsLib;
    using TempestDante.IODevice;

    /// <summary>
    /// Provides methods allowing for configurations of Dante DualDomainRouting.
    /// </summary>
    public static class DualDomainRoutingDeviceConfigurationExtensions
    {
        /// <summary>
        /// Applies the current channels configuration for Dante virtual tie lines.
        /// </summary>
        /// <param name="danteDeviceDriver">The Dante device.</param>
        /// <param name="dualDomainChannelsConfiguration">
        /// The co-domain encapsulating the audio devices' configuration for Dante DualDomainRouting.
        /// </param>
        public static void ApplyDualDomainChannelsConfiguration(
            this DanteDeviceDriver danteDeviceDriver,
            ISpecifiesDualDomainDevice dualDomainChannelsConfiguration)
        {
            // Both overloads follow the same steps. One converter is created for the device's host
            // and disposed as soon as the single command has been added.
            PriroraAssert.Assert(danteDeviceDriver != null);
            PriroraAssert.Assert(dualDomainChannelsConfiguration != null);

            using (var bitmapSiteDriveConverter = new DualDomainLayersUpdater(danteDeviceDriver.NetHost))
            {
                bitmapSiteDriveConverter.ApplyDualDomainConfiguration(dualDomainChannelsConfiguration);
            }
        }

        /// <summary>
        /// Applies the Dante Dual Domain channels configuration.
        /// </summary>
        /// <param name="danteDeviceHostDomain">The Dante device host domain.</param>
        /// <param name="dualDomainChannelsConfiguration">The dual domain channels configuration.</param>
        public static void ApplyDualDomainChannelsConfiguration(
            this Host danteDeviceHostDomain,
            ISpecifiesDualDomainDevice dualDomainChannelsConfiguration)
        {
            // This overload is for callers that already hold the host domain rather than the
            // driver.
            PriroraAssert.Assert(danteDeviceHostDomain != null);
            PriroraAssert.Assert(dualDomainChannelsConfiguration != null);

            using (var bitmapSiteDriveConverter = new DualDomainLayersUpdater(danteDeviceHostDomain))
            {
                bitmapSiteDriveConverter.ApplyDualDomainConfiguration(dualDomainChannelsConfiguration);
            }
        }

        /// <summary>
        /// Clears the dual domain device configuration.
        /// </summary>
        /// <param name="danteDeviceDriver">The Dante device driver.</param>
        public static void ClearConfguration(this DanteDeviceDriver danteDeviceDriver)
        {
            // Clearing adds a command with no configuration, through the same converter lifetime
            // as when applying one.
            PriroraAssert.Assert(danteDeviceDriver != null);

            using (var bitmapSiteDriveConverter = new DualDomainLayersUpdater(danteDeviceDriver.NetHost))
            {
                bitmapSiteDriveConverter.ResetToVirtualTieLines();
            }
        }
    }
}
