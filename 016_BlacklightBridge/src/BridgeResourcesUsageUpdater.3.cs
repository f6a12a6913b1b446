/*
 * Keeps the bridge resource-usage reporters in step with the primary Blacklight port drivers. Once
 * the manager reports its port drivers built, it subscribes to each driver's port-mode change and
 * refreshes that driver's usage. A mode change refreshes only the matching driver, while
 * UpdateAllReporters refreshes them all on demand.
 */
using System;
using System.Linq;

using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;

using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

using System.ComponentModel.Composition;

using PRIRORA.UtilsLib;


namespace Blacklight.Bridge
{
	[Export]
	internal class BridgeResourcesUsageUpdater : IBlacklightBridgeInitComponent
	{
		private readonly BlacklightPortDriversManager blacklightPortDrivers;
		private readonly BlacklightBridgeResourcesUsageReportersProvider resourcesUsage;


		[ImportingConstructor]
		private BridgeResourcesUsageUpdater(BlacklightPortDriversManager blacklightPortDrivers,
			BlacklightBridgeResourcesUsageReportersProvider resourcesUsage)
		{
			this.blacklightPortDrivers = blacklightPortDrivers;
			this.resourcesUsage = resourcesUsage;

			// Registers the build handler with the manager. The port-mode subscriptions depend on
			// it, since none are made here.
			this.blacklightPortDrivers.AddPortDriversBuiltHandlerOrCall(this.HandlePortDriversBuilt);
		}


		internal void UpdateAllReporters()
		{
			foreach (var portDriver in this.blacklightPortDrivers.AllPrimaryBlacklightPortDrivers)
			{
				this.resourcesUsage.UpdateReporterUsage(portDriver);
			}
		}


		private void HandlePortDriversBuilt(object sender, EventArgs e)
		{
			foreach (var portDriver in this.blacklightPortDrivers.AllPrimaryBlacklightPortDrivers)
			{
				// Each driver is subscribed and refreshed at once, so its usage is current before
				// any mode change arrives.
				portDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += this.HandlePortModeChanged;
				this.resourcesUsage.UpdateReporterUsage(portDriver);
			}
		}


		private void HandlePortModeChanged(object sender, EventArgs ea)
		{
			var bpmea = ea as BlacklightPortModeEventArgs;

			if (bpmea == null)
			{
				return;
			}

			// The event's port number is mapped into the primary-port index range and matched
			// against each driver's IndexInRange. Other event argument types and unmatched ports
			// are ignored.
			var property = this.blacklightPortDrivers.AllPrimaryBlacklightPortDrivers
				.FirstOrDefault(port => port.IndexInRange ==
				AssignerRegularityHelper.ToIndex(AssignerRegularity.PrimaryBlacklightPorts, bpmea.PortNumber));

			if (property != null)
			{
				this.resourcesUsage.UpdateReporterUsage(property);
			}
		}
	}
}
