/*
 * A shared bootstrap component that reuses the resource-collection editor base. It hands the base
 * the core domains manager and a one-item detector list holding the imported Live Dante Expansion
 * detector.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ImageEditorSerializer : ResourceCollectionEditorSerializer
    {
        /// <summary>
        /// MEF calls this private constructor and supplies the detector. The shared policy means
        /// one instance, and so one list.
        /// </summary>
        [ImportingConstructor]
        private ImageEditorSerializer(ConfiguredLiveDanteExpansionDetector configuredLiveDanteExpansionDetector)

            : base(CoreComponentsImporter.DomainsManager, new List<ConfiguredDeviceDetector> { configuredLiveDanteExpansionDetector })
        {
        }
    }
}
