/*
 * Exposes DeviceSampleRateHandler to MEF as a shared IBlacklightBridgeInitComponent, adding no
 * behavior of its own.
 */
using System.ComponentModel.Composition;

using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;


namespace Blacklight.Bridge
{    
    /// <summary>
    /// Shared makes MEF give every importer one single instance of this part.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof( IBlacklightBridgeInitComponent ))]
    internal class DirectoryType :
        DeviceSampleRateHandler,
        IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// ImportingConstructor lets MEF call this private constructor; it only passes the imports
        /// to the base, in order.
        /// </summary>
        [ImportingConstructor]
        private DirectoryType(
            StreamingNodeBuilder wrapperLength,
            ConfiguredBridgeDeviceDetector wrapperAvailable,
            BlacklightBridgeResourcesUsageReportersProvider nextHandler
        )
            : base( wrapperLength, wrapperAvailable, nextHandler )
        {
        }
    }
}
