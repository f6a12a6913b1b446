/*
 * Binds the LDE's current configuration provider, streaming node builder and Dante driver lookup
 * into the shared DeviceConfigReapplier, and adds no behaviour of its own. It is exported both as
 * an LDE init component and under its own type, so LdeRoutesRemaker can import this same shared
 * instance and subscribe to its AppliedConfiguration event.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Routing.Construction;

    /// <summary>
    /// Automatically configures dual-domain streaming if dual-domain device configuration changes.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [Export]
    internal class LdeDeviceConfigReapplier : DeviceConfigReapplier, ILiveDanteExpansionInitComponent
    {
        #region Constructors and Destructors

        /// <summary>
        /// The constructor is private, so instances come only from MEF composition.
        /// </summary>
        [ImportingConstructor]
        private LdeDeviceConfigReapplier(
            LdeCurrentConfigurationProvider ledDualDomainDeviceConfig, 
            StreamingNodeBuilder streamingNodeBuilder, 
            DeviceDriverLookup danteDeviceDriverLookup)
            : base(ledDualDomainDeviceConfig, streamingNodeBuilder, danteDeviceDriverLookup)
        {
        }

        #endregion
    }
}
