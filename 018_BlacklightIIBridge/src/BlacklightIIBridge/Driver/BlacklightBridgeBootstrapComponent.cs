/*
 * Publishes a server bootstrap component through a MEF export of IServerBootstrapComponent, built
 * on InitComponentImporter over IBlacklightBridgeInitComponent, and traces its construction when
 * the container creates it.
 */
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.UtilsLib.Platform.Composition;

namespace BlacklightIIBridge.Driver {
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class BlacklightBridgeBootstrapComponent : InitComponentImporter<IBlacklightBridgeInitComponent>,
        IServerBootstrapComponent {
        internal BlacklightBridgeBootstrapComponent() {
            TraceConstruction();
        }

        public void TraceConstruction() {
            this.TraceConstructionExtension();
        }
    }
}
