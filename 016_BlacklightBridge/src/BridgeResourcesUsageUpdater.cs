using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight.Bridge
{
    /// <summary>
    /// Updates main DSP resources usage reporters.
    /// </summary>
    [Export]
    class BridgeResourcesUsageUpdater : IBlacklightBridgeInitComponent
    {
        readonly BlacklightPortDriversManager _portDriversManager;

        readonly BlacklightBridgeResourcesUsageReportersProvider _bridgeSwitcher;

        /// <summary>
        /// Initialises an instance of the <see cref="BridgeResourcesUsageUpdater"/> class.
        /// </summary>
        [ImportingConstructor]
        BridgeResourcesUsageUpdater(
            BlacklightPortDriversManager BlacklightDriversManager,
            BlacklightBridgeResourcesUsageReportersProvider BlacklightBridgeUsageReportersProvider
        )
        {
            // Both fields must be set before the next call, as it may run OnAllPortDriversCreated
            // at once.
            _portDriversManager = BlacklightDriversManager;
            _bridgeSwitcher = BlacklightBridgeUsageReportersProvider;

            // When the initialisation process creates the port driver objects, call OnAllPortDriversCreated
            _portDriversManager.AddPortDriversBuiltHandlerOrCall(OnAllPortDriversCreated);
        }

        /// <summary>
        /// Updates the usage reporters of all primary Blacklight ports.
        /// </summary>
        internal void UpdateBridgeResourcesUsageReporters()
        {
            // Every primary port is refreshed, not only the one whose configuration changed.
            foreach (var port in _portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                _bridgeSwitcher.UpdateReporterUsage(port);
            }
        }

        /// <summary>
        /// Called once all port drivers are built: subscribes to port mode changes and
        /// updates the usage reporters of all primary Blacklight ports.
        /// </summary>
        void OnAllPortDriversCreated(object sender, EventArgs ee)
        {
            foreach (var port in _portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                // Mode-change handlers are added here rather than in the constructor, because the
                // port drivers may not exist until this runs.
                port.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += PortModeChanged;
                _bridgeSwitcher.UpdateReporterUsage(port);
            }
        }

        /// <summary>
        /// Updates the usage reporter of the port whose mode changed.
        /// </summary>
        void PortModeChanged(object sender, EventArgs ee)
        {
            // Only mode-change arguments carry the port number; other event arguments are ignored.
            var args = ee as BlacklightPortModeEventArgs;
            if (args == null)
            {
                return;
            }
            
            // Get affected port.
            var affectedPort = _portDriversManager.AllPrimaryBlacklightPortDrivers.FirstOrDefault(port => port.IndexInRange == AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBlacklightCard, args.PortNumber));
            // A mode change for a port with no primary driver updates nothing.
            if (affectedPort != null)
            {
                _bridgeSwitcher.UpdateReporterUsage(affectedPort);
            }
        }
    }
}
