/*
 * Keeps the resources-usage reporter of each bridge port driver in step with configuration and
 * port mode. The constructor wires two triggers. A configuration change refreshes every driver's
 * reporter, and the port-drivers-built callback refreshes each driver while subscribing to its
 * port-mode changes. A later mode change then refreshes only the driver whose range index matches
 * the event's port number.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;

namespace Blacklight.Bridge
{
	[Export( typeof( IBlacklightBridgeInitComponent ) )]
	internal class ResourcesUsageReportingUpdater : IBlacklightBridgeInitComponent
	{
		/// <summary>
		/// MEF can invoke this private constructor because it is marked ImportingConstructor.
		/// </summary>
		[ImportingConstructor]
		private ResourcesUsageReportingUpdater( BlacklightPortDriversManager portDriversManager ,BlacklightBridgeResourcesUsageReportersProvider reportersProvider, BlacklightBridgeConfigurationManager configurationManager )
		{
			this.portDriversManager = portDriversManager;
			this.reportersProvider = reportersProvider;

			configurationManager.ConfigurationChanged += OnConfigurationChanged;
			this.portDriversManager.AddPortDriversBuiltHandlerOrCall( OnPortDriversBuilt );
		}

		private void OnConfigurationChanged( object sender ,DualDomainRoutingConfigurationEventArgs e )
		{
			foreach( BlacklightPortDriver blacklightPortDriver in
				this.portDriversManager.AllBlacklightPortDrivers )
				this.reportersProvider.UpdateReporterUsage( blacklightPortDriver );
		}

		private void OnPortDriversBuilt( object sender ,EventArgs e )
		{
			foreach( BlacklightPortDriver blacklightPortDriver in this.portDriversManager.AllBlacklightPortDrivers )
			{
				// Mode subscriptions are made here, where the drivers are known to exist.
				blacklightPortDriver.ConfiguredBlacklightPortModeProvider
					.BlacklightPortModeChanged += OnPortModeChanged;

				this.reportersProvider.UpdateReporterUsage( blacklightPortDriver );
			}
		}

		private void OnPortModeChanged( object sender ,EventArgs e )
		{
			BlacklightPortModeEventArgs modeEventArguments = e as BlacklightPortModeEventArgs;

			// Events carrying any other argument type are ignored.
			if( modeEventArguments == null ) return;

			// The port number is converted to a range index against the maximum port count and
			// matched to IndexInRange; with no match, nothing is updated.
			BlacklightPortDriver blacklightPortDriver =
				this.portDriversManager.AllBlacklightPortDrivers.FirstOrDefault( d => d.IndexInRange ==
					AssignerRegularityHelper.ToIndex( BlacklightBridgeDriver.MaximumBlacklightBridgeDriverPorts ,
						modeEventArguments.PortNumber ) );

			if( blacklightPortDriver != null ) this.reportersProvider
				.UpdateReporterUsage( blacklightPortDriver );
		}

		private readonly BlacklightPortDriversManager portDriversManager;
		private readonly BlacklightBridgeResourcesUsageReportersProvider reportersProvider;
	}
}
