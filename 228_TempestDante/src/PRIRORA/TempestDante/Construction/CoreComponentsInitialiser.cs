using PRIRORA.DanteDotNet.Network;
using System.Net.NetworkInformation;


namespace PRIRORA.TempestDante.Construction
{
	/// <summary>
	/// Used in initialising the core Tempest.Dante components.
	/// </summary>
	public static class CoreComponentsInitialiser
	{
		/// <summary>
		/// Configures the specified core components.
		/// </summary>
		/// <param name="factories">The factories.</param>
		public static void Init(CoreComponentsInitialiserFactories factories)
		{
			// Both adapter dependencies are set before the subscriptions function is created. Each
			// factory is called once here.
			NetworkInterfaceManager.NetworkAdapterConfigurationProvider = factories.NetworkAdapterConfigurationProviderFactory();
			NetworkInterfaceManager.NetworkAdapterMonitor = factories.NetworkAdapterMonitorFactory();	

			// The instance is not kept. Its constructor registers it as a function called
			// "DanteSubscriptionsFunction".
			new DanteSubscriptionsFunction();
		}
	}
}
