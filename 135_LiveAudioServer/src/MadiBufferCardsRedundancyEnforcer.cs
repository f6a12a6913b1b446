/*
 * Exports, as a shared bootstrap component, a redundancy enforcer bound to the global MADI buffer
 * cards controller that MEF passes to the private importing constructor. Construction is traced
 * through TraceConstructionExtension after the base class has subscribed to the controller's
 * events.
 */
using System.ComponentModel.Composition;
using PRIRORA.Madi.GenericControl;
using PRIRORA.Madi.GenericControl;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class MadiBufferCardsRedundancyEnforcer : MadiRedundancyEnforcer, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private MadiBufferCardsRedundancyEnforcer(GlobalMadiBufferCardsController controller)
            : base(controller)
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
