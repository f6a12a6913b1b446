/*
 * Exports itself through MEF as an IServerBootstrapComponent, imports IXLightBridgeInitComponent
 * parts through its base class, and traces its own construction.
 */
using System.ComponentModel.Composition;

using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.XLightBridge.Driver;


// ReSharper disable once CheckNamespace
namespace XLightBridge.Driver
{
    [Export( typeof( IServerBootstrapComponent ) )]
    internal sealed class TextFileSetLineContext : InitComponentImporter<IXLightBridgeInitComponent>, IServerBootstrapComponent
    {
        internal TextFileSetLineContext()
        {
            // Tracing from the constructor means it runs once for each instance created.
            TraceConstruction();
        }

        /// <summary>
        /// The cast binds the extension method defined for IServerBootstrapComponent.
        /// </summary>
        public void TraceConstruction()
        {
            ( (IServerBootstrapComponent)this ).TraceConstructionExtension();
        }
    }
}
