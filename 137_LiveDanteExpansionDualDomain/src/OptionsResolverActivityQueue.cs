/*
 * Registers one shared MEF part as an ILiveDanteExpansionInitComponent whose behaviour comes
 * wholly from DeviceSampleRateHandler, with a constructor that only forwards three imported
 * dependencies to the base.
 */
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal class OptionsResolverActivityQueue : DeviceSampleRateHandler, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// Being private, this constructor is reachable only through MEF composition, which must
        /// resolve all three parameters first.
        /// </summary>
        [ImportingConstructor]
        private OptionsResolverActivityQueue(
            StreamingNodeBuilder queryHeader,
            ConfiguredLiveDanteExpansionDetector currentKeywords,
            FormSettingsActivityQueue firstUserData
            ) : base(queryHeader, currentKeywords, firstUserData)
        {
        }
    }
}
