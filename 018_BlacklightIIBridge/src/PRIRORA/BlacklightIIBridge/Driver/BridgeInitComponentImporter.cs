/*
 * Exports an importer of IBlacklightBridgeInitComponent parts to MEF composition under the
 * IServerBootstrapComponent contract, and traces each instance as it is constructed.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.BlacklightIIBridge.Driver
{
    /// <summary>
    /// Implementation <see cref="IBlacklightBridgeInitComponent"/>.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    sealed class BridgeInitComponentImporter : InitComponentImporter<IBlacklightBridgeInitComponent>,
        IServerBootstrapComponent
    {
        internal BridgeInitComponentImporter()
        {
            // Called inside the constructor, so the trace is written as soon as an instance is
            // created.
            TraceConstruction();
        }

        /// <inheritdoc />
        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
