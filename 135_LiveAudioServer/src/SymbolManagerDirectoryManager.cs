/*
 * Applies GroupTypeDirectoryManager's sample-rate-driven redundancy forcing to the global MADI
 * buffer cards controller. It is exported as a shared MEF bootstrap component, so one container
 * yields one instance.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;
    using PRIRORA.Madi.GenericControl;
    using PRIRORA.UtilsLib.Platform.Composition;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class SymbolManagerDirectoryManager : GroupTypeDirectoryManager, IServerBootstrapComponent
    {
        /// <summary>
        /// MEF injects the controller; the base constructor asserts it, reads the sample rate and
        /// subscribes to events before tracing runs.
        /// </summary>
        [ImportingConstructor]
        private SymbolManagerDirectoryManager(GlobalMadiBufferCardsController madiBufferCardsController)
            : base(madiBufferCardsController)
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
