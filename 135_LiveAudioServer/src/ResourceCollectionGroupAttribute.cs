/*
 * Creates one shared MEF bootstrap instance of the sample-rate-driven redundancy forcing, bound to
 * the injected GlobalMadiBufferCardsController, and traces its construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.Madi.GenericControl;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ResourceCollectionGroupAttribute : MenuItemHelperGroupAttribute, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private ResourceCollectionGroupAttribute(GlobalMadiBufferCardsController handlerCount)
            : base(handlerCount)
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        { this.TraceConstructionExtension(); }
    }
}
