/*
 * Bootstraps device-scope control for the Live Dante Expansion, giving the base controller the
 * shared domains manager and a detector list that holds only the imported configured-LDE detector.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer {
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LiveDanteExpansionController : DeviceScopeController {
        [ImportingConstructor]
        private LiveDanteExpansionController(ConfiguredLiveDanteExpansionDetector ldeDetector)
            : base(CoreComponentsImporter.DomainsManager, new List<ConfiguredDeviceDetector>() { ldeDetector })
        {
        }
    }
}
