/*
 * Exported through MEF as an IServerBootstrapComponent; the InitComponentImporter base handles
 * IXLightBridgeInitComponent, and this class traces its own construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.XLightBridge.Driver;

namespace XLightBridge.Driver
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class XLightBridgeInitComponentImporter : InitComponentImporter<IXLightBridgeInitComponent>,
        IServerBootstrapComponent
    {
        internal XLightBridgeInitComponentImporter()
        {
            // Runs after the base constructor has completed, so the trace happens once the object
            // is built.
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            // Forwards to the shared extension helper, passing this instance.
            ServerBootstrapComponentExtensions.TraceConstructionExtension(this);
        }
    }
}
