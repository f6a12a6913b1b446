/*
 * Exposes the base sample-rate handler to the composition container as an expansion init
 * component, adding no behaviour of its own.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// With a shared policy, the container creates one instance and gives that same instance to
    /// every importer.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [SuppressMessage("ReSharper", "PartialTypeWithSinglePart")]
    internal class WindowSiteDriveConverter : DeviceSampleRateHandler, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// The container can call this private constructor and supplies all three arguments from
        /// its exports.
        /// </summary>
        [ImportingConstructor]
        private WindowSiteDriveConverter(StreamingNodeBuilder nameToken, ConfiguredLiveDanteExpansionDetector reasonCount, StubDesignerDriveConverter syncObjectLength)
            : base(nameToken, reasonCount, syncObjectLength)
        {
        }
    }
}
