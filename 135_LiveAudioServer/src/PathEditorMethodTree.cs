/*
 * Registers with MEF one shared instance of the sample-rate redundancy logic, built over the
 * imported local MADI buffer cards controller, as a server bootstrap component that traces its own
 * construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.Madi.GenericControl;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PathEditorMethodTree : DomainTreeMethodTree, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private PathEditorMethodTree(GlobalMadiBufferCardsController madiBufferCardsController)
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
