/*
 * Bootstrap component whose InitComponentImporter base is typed to ConditionQueueConditionSet, the
 * type exported by the status-function sets. Its own constructor only records a construction
 * trace.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class StatusFunctionsImporter : InitComponentImporter<ConditionQueueConditionSet>, IServerBootstrapComponent
    {
        [ImportingConstructor]
        private StatusFunctionsImporter()
        {
            this.TraceConstruction();
        }

        public void TraceConstruction()
        {
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }
    }
}
