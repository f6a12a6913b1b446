/*
 * Exports one shared bootstrap component that gives the MEF-supplied MADI buffer cards controller
 * the redundancy-forcing behaviour of ReferenceQueueConditionSet and traces its own construction.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;
    using PRIRORA.Madi.GenericControl;
    using PRIRORA.UtilsLib.Composition;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class DatabaseDictionaryConditionSet : ReferenceQueueConditionSet, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private DatabaseDictionaryConditionSet(GlobalMadiBufferCardsController madiBufferCardsController)
            : base(madiBufferCardsController)
        {
            this.TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
