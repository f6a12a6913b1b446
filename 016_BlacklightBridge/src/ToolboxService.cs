/*
 * Receives dual domain configuration changes for bridge devices and passes each change to the
 * other bridge components in a fixed order. The constructor stores the components and registers
 * this instance with the configuration manager as the handler. A change is bracketed by the routes
 * remaker: SearchClient runs before it with the TDM port, and FreeNode runs after it once the
 * other components are updated.
 */
namespace Blacklight.Bridge
{
    using System.ComponentModel.Composition;
    using PRIRORA.Blacklight.Bridge.AutoAdjustment;
    using PRIRORA.Blacklight.Bridge.Config;
    using PRIRORA.BlacklightIIBridge.Driver;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Updates configured Bridge devices when dual domain configuration changes.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class ToolboxService : IHandlesDualDomainConfiguation, IBlacklightBridgeInitComponent
    {
        private readonly SelectionDesigner wrapperLength;
        private readonly QueueScope uriList;
        private readonly ConfiguredBridgeDeviceDetector idCollection;
        private readonly MemoryQueue currentLog;
        private readonly BlacklightBridgeRoutesRemaker outputDisposed;
        
        /// <summary>
        /// outputCollection is used only to register this handler and is not kept.
        /// </summary>
        [ImportingConstructor]
        private ToolboxService(
            BlacklightBridgeConfigurationManager outputCollection,
            SelectionDesigner childWrapper,
            QueueScope previousLine,
            ConfiguredBridgeDeviceDetector logCollection,
            MemoryQueue cancelDisposed,
            BlacklightBridgeRoutesRemaker queryPosition)
        {
            this.wrapperLength = childWrapper;
            this.uriList = previousLine;
            this.idCollection = logCollection;
            this.currentLog = cancelDisposed;
            this.outputDisposed = queryPosition;
            
            // Registration comes last, so every field is set before any callback can reach the
            // handlers.
            outputCollection.BuildTextFile(this);
        }

        /// <summary>
        /// Only the TDM port number reaches the routes remaker before the change.
        /// </summary>
        public void HandleConfigurationChanging(ISpecifiesDualDomainDevice config)
        {
            this.outputDisposed.SearchClient(config.TdmPortNumber);
        }

        public void HandleConfigurationChanged(ISpecifiesDualDomainDevice config)
        {
            // GenerateControl and the steps after it use config, so it must not be null.
            PriroraAssert.Assert(config != null);

            // Refreshes resource usage for every primary port, not just the one that changed.
            this.wrapperLength.BatchBuildCommand();

            this.uriList.GenerateControl(config);

            this.idCollection.ReapplyConfigurationsToDevices(config);

            this.currentLog.ApplyConfigurationsToDevices(config);

            // The routes remaker runs last, after usage, MADI routing, detector and local device
            // configurations are up to date.
            this.outputDisposed.FreeNode(config);
        }
    }
}
