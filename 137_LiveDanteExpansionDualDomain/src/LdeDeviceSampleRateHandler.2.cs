/*
 * Binds the LDE streaming node builder, configured-device detector, resource usage reporters
 * provider and console sample rate status into the shared DeviceSampleRateHandler, adding no
 * behaviour. It is exported only as ILiveDanteExpansionInitComponent, so it is reached through
 * that contract and never imported by its own type.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;

    using PRIRORA.ConsoleIO;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Routing.Construction;

    /// <summary>
    /// Shared creation policy gives one instance per container.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal class LdeDeviceSampleRateHandler : DeviceSampleRateHandler, ILiveDanteExpansionInitComponent
    {
        #region Constructors and Destructors

        /// <summary>
        /// The reporters provider passed to the base yields only the LDE's own dual-domain resource
        /// reporter.
        /// </summary>
        [ImportingConstructor]
        private LdeDeviceSampleRateHandler(
            StreamingNodeBuilder streamingNodeBuilder, 
            ConfiguredLiveDanteExpansionDetector ledConfiguredDeviceDetector, 
            LdeResourcesUsageReportersProvider ledResourcesUsageReportersProvider, 
            ConsoleSampleRateStatus sampleRateStatus)
            : base(streamingNodeBuilder, ledConfiguredDeviceDetector, ledResourcesUsageReportersProvider, sampleRateStatus)
        {
        }

        #endregion
    }
}
