/*
 * Exported through MEF as an IServerBootstrapComponent; building an instance at once records a
 * construction trace by passing itself to the shared extension helper.
 */
using System.ComponentModel.Composition;

using PRIRORA.UtilsLib.Composition;

using PRIRORA.XLightBridge.Driver;

namespace XLightBridge.Driver
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class NodeInfoMenuItemManager : InitComponentImporter<IXLightBridgeInitComponent>, IServerBootstrapComponent
    {
        internal NodeInfoMenuItemManager()
        {
            this.TraceConstruction();
        }

        /// <summary>
        /// Public to satisfy the interface; because the constructor calls it, each instance writes
        /// one trace.
        /// </summary>
        public void TraceConstruction()
        {
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }
    }
}
