/*
 * Exports the importer of bridge init components to MEF composition as a server bootstrap
 * component, and records a construction trace each time one is created.
 */
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.UtilsLib.Platform.Composition;

namespace BlacklightIIBridge.Driver
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class BridgeInitComponentImporter : InitComponentImporter<IBlacklightBridgeInitComponent>, IServerBootstrapComponent
    {
        internal BridgeInitComponentImporter()
        {
            TraceConstruction();
        }

        public void TraceConstruction() => this.TraceConstructionExtension();
    }
}
