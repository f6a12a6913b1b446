/*
 * Exported through MEF as a server bootstrap component typed over IBlacklightBridgeInitComponent;
 * building an instance calls TraceConstruction, which passes it to a shared extension helper.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Information;
using PRIRORA.UtilsLib.Composition;

namespace BlacklightIIBridge.Driver {

    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class BridgeInitComponentImporter : InitComponentImporter<IBlacklightBridgeInitComponent>, IServerBootstrapComponent {
        internal BridgeInitComponentImporter() {
            TraceConstruction();
        }

        /// <summary>
        /// Calls the static extension method directly with this, so the tracing logic stays in
        /// ServerBootstrapComponentExtensions.
        /// </summary>
        public void TraceConstruction() {
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }
    }
}
