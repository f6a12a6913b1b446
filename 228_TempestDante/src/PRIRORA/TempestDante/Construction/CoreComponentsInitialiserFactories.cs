using System;
using System.Net.NetworkInformation;
using PRIRORA.DanteDotNet.Network;

namespace PRIRORA.TempestDante.Construction
{
	/// <summary>
	/// Provides the factories Tempest.Dante must use to initialise its core components.
	/// </summary>
	public class CoreComponentsInitialiserFactories
	{
		/// <summary>
		/// Factories rather than instances are stored, so the provider and monitor are only created
		/// when Init calls them.
		/// </summary>
		private readonly Func<IProvidesNetworkAdapterConfiguration> networkAdapterConfigurationProviderFactory;
		private readonly Func<IMonitorsNetworkAdapters> networkAdapterMonitorFactory;

		/// <summary>
		/// Initializes a new instance of the <see cref="CoreComponentsInitialiserFactories"/> class.
		/// </summary>
		/// <param name="networkAdapterConfigurationProviderFactory">The network adapter configuration provider factory.</param>
		/// <param name="networkAdapterMonitorFactory">The network adapter monitor factory.</param>
		public CoreComponentsInitialiserFactories(Func<IProvidesNetworkAdapterConfiguration> networkAdapterConfigurationProviderFactory, Func<IMonitorsNetworkAdapters> networkAdapterMonitorFactory)
		{
			// Neither factory is checked for null here. A null factory only fails when Init
			// invokes it.
			this.networkAdapterConfigurationProviderFactory = networkAdapterConfigurationProviderFactory;
			this.networkAdapterMonitorFactory = networkAdapterMonitorFactory;
		}

		/// <summary>
		/// The network adapter configuration provider.
		/// </summary>
		public Func<IProvidesNetworkAdapterConfiguration> NetworkAdapterConfigurationProviderFactory => networkAdapterConfigurationProviderFactory;

		/// <summary>
		/// The network adapter monitor.
		/// </summary>
		public Func<IMonitorsNetworkAdapters> NetworkAdapterMonitorFactory => networkAdapterMonitorFactory;
	}
}
