/*
 * Server bootstrap component whose base is parameterized with ControlEditorActivityQueue, the type
 * the usage and headroom reporting classes export; constructing it only records a trace.
 */
using System.ComponentModel.Composition;

using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.UtilsLib;

namespace LiveAudioServer {
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class UsageReportingBootstrap : InitComponentImporter<ControlEditorActivityQueue> , IServerBootstrapComponent {
        [ImportingConstructor]
        private UsageReportingBootstrap() {
            TraceConstruction();
        }

        public void TraceConstruction() {
            this.TraceConstructionExtension();
        }
    }
}
