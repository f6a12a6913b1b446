/*
 * Exports one shared startup component through MEF; all of its behavior comes from its base class,
 * which receives three dependencies resolved by the container.
 */
using System.ComponentModel.Composition;

using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// With the Shared creation policy, every importer of the init-component contract within a
    /// container gets the same instance.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class BitmapContextEditorSerializer : DeviceSampleRateHandler, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// The constructor is private, so other code cannot call it, but MEF can still invoke it
        /// through reflection. It adds no logic and passes its three imports to the base in the
        /// order received.
        /// </summary>
        [ImportingConstructor]
        private BitmapContextEditorSerializer(
            StreamingNodeBuilder parentUri,
            ConfiguredLiveDanteExpansionDetector cancelAvailable,
            ControlEditorEditorSerializer containerDisposed)
            : base(
                parentUri,
                cancelAvailable,
                containerDisposed)
        {
        }
    }
}
