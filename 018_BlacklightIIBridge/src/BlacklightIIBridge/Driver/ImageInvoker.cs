/*
 * Exports, through MEF, a server bootstrap component built on an importer typed to the bridge's
 * init component interface, and traces its own construction whenever an instance is created.
 */
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;

namespace BlacklightIIBridge.Driver
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class ImageInvoker : InitComponentImporter<IBlacklightBridgeInitComponent>, IServerBootstrapComponent
    {
        internal ImageInvoker()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
