/*
 * Exported through MEF as a server bootstrap component, this sealed class derives from
 * InitComponentImporter over IBlacklightBridgeInitComponent and traces its construction.
 */
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.BlacklightIIBridge.Driver
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class BuiltInDeviceTransitioner : InitComponentImporter<IBlacklightBridgeInitComponent>, IServerBootstrapComponent
    {
        internal BuiltInDeviceTransitioner() => TraceConstruction();

        /// <summary>
        /// The constructor calls this, so tracing runs once for each instance created.
        /// </summary>
        public void TraceConstruction() => this.TraceConstructionExtension();
    }
}
