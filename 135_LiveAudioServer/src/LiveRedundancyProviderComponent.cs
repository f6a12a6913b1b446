/*
 * Registers LiveRedundancyProvider as a shared bootstrap component, so MEF creates a single
 * instance. MEF injects the GlobalMadiBufferCardsController, and the base constructor wires the
 * redundancy events before this constructor traces construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.Madi.GenericControl;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class LiveRedundancyProviderComponent : LiveRedundancyProvider, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private LiveRedundancyProviderComponent(GlobalMadiBufferCardsController globalMadiBufferIoController)
            : base(globalMadiBufferIoController)
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
