/*
 * Shared bootstrap component that applies the 96 kHz redundancy forcing to the global MADI buffer
 * cards controller supplied by composition, and traces its own construction.
 */
using PRIRORA.Madi.GenericControl;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class DiskCollectionDatabaseEditor : DockingPaneStreamDatabaseEditor, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private DiskCollectionDatabaseEditor(GlobalMadiBufferCardsController buildProject)
            : base(buildProject)
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
