/*
 * Handles dual-domain configuration changes for the bridge through one shared instance. The
 * constructor keeps five collaborators and registers the instance with the configuration manager
 * through RegisterLine. The changing call passes only the TDM port number to the routes remaker.
 * The changed call runs a fixed sequence over the same config across all five collaborators.
 */
using System.ComponentModel.Composition;

using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.Blacklight.Bridge.AutoAdjustment;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.DualDomainRouting;
using PRIRORA.UtilsLib;

namespace Blacklight.Bridge
{
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal class BridgeConfigurationChangeHandler : IHandlesDualDomainConfiguation, IBlacklightBridgeInitComponent
    {
        [ImportingConstructor]
        private BridgeConfigurationChangeHandler(
            BlacklightBridgeConfigurationManager manager,
            StubManager connectionsManager,
            BitmapList bitmapList,
            ConfiguredBridgeDeviceDetector detector,
            BridgeDeviceConfigReapplier configReapplier,
            BlacklightBridgeRoutesRemaker routesRemaker )
        {
            this.connectionsManager = connectionsManager;
            this.bitmapList = bitmapList;
            this.detector = detector;
            this.configReapplier = configReapplier;
            this.routesRemaker = routesRemaker;

            // Registration happens inside the constructor, so the instance is handed over as soon
            // as MEF builds it; the manager itself is not kept as a field.
            manager.RegisterLine( this );
        }

        public void HandleConfigurationChanging( ISpecifiesDualDomainDevice config )
        {
            routesRemaker.JoinTreeNode( config.TdmPortNumber );
        }

        public void HandleConfigurationChanged( ISpecifiesDualDomainDevice config )
        {
            PriroraAssert.Assert( config != null );

            // The order is fixed: connections and the bitmap list are updated first, then device
            // configurations are reapplied twice through different paths, and the route search
            // runs last.
            connectionsManager.RegisterEmulator();
            bitmapList.EditTeltanex( config );
            detector.ReapplyConfigurationsToDevices( config );
            configReapplier.ApplyConfigurationsToDevices( config );
            routesRemaker.SearchStream( config );
        }

        private readonly StubManager                    connectionsManager;
        private readonly BitmapList                     bitmapList;
        private readonly ConfiguredBridgeDeviceDetector detector;
        private readonly BridgeDeviceConfigReapplier    configReapplier;
        private readonly BlacklightBridgeRoutesRemaker  routesRemaker;
    }
}
