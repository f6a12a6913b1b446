using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.SolraLor;
using PRIRORA.DualDomainRouting;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveAudioServer
{
    /// <summary>
    /// Implementation of the server component bits required
    /// to hook Live Dante Expansion into the the server.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class LiveDanteExpansionServerBootstrapComponent : MenuItemTokenSymbolSite
    {
        /// <summary>
        /// Constructor marked as <see cref="ImportingConstructorAttribute"/> for Managed
        /// Extensibility Framework (MEF).
        /// </summary>
        [ImportingConstructor]
        [SuppressMessage("Microsoft.Usage",
                         "CA2214:DoNotCallOverridableMethodsInConstructors",
                         Justification = "No risk, default method that is not overriden within this class' hierarchy.")]
        private LiveDanteExpansionServerBootstrapComponent(ConfiguredLiveDanteExpansionDetector configuredDetector)
            : base(CoreComponentsImporter.DomainsManager,
                   new List<ConfiguredDeviceDetector> { configuredDetector })
        {
        }
    }
}
