/*
 * Registers a shared MEF bootstrap component that passes its base class the core domains manager
 * together with a list holding only the imported configured Live Dante Expansion detector.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class ActivityCollectionOutlineAttribute : DirectoryInvokerOutlineAttribute
    {
        /// <summary>
        /// The constructor is private, so instances come only from MEF composition, which supplies
        /// the detector.
        /// </summary>
        [ImportingConstructor]
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "This is used by MEF to create instances")]
        private ActivityCollectionOutlineAttribute(ConfiguredLiveDanteExpansionDetector detector)
            : base(CoreComponentsImporter.DomainsManager, new List<ConfiguredDeviceDetector>{detector}) { }
    }
}
