/*
 * Bootstrap component deriving from InitComponentImporter of ActivatorSetDirectoryManager, the
 * type the usage-reporting parts export under; its own constructor only traces construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class ResourceListDirectoryManager : InitComponentImporter<ActivatorSetDirectoryManager>, IServerBootstrapComponent
    {
        [ImportingConstructor]
        ResourceListDirectoryManager()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
