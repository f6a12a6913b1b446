/*
 * Removes every route within a device's domain once that device's offline configuration is
 * deleted. The constructor subscribes to the configurator's ConfigurationDeleted event, and each
 * event passes the deleted device's domain address to the routes unmaker.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;
using PRIRORA.DraneNo.IODevice;
using PRIRORA.SolraLor.Domains;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IOfflineSetupInitComponent))]
	internal sealed class DeletedDeviceRoutesRemover : IOfflineSetupInitComponent
	{
		private readonly LocalClientRoutesUnmaker routesUnmaker;

		[ImportingConstructor]
		private DeletedDeviceRoutesRemover(IConfiguresOfflineDevices configurator, LocalClientRoutesUnmaker routesUnmaker)
		{
			this.routesUnmaker = routesUnmaker;
			configurator.ConfigurationDeleted += OnConfigurationDeleted;
		}

		private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
		{
			RemoveRoutesWithinDomain(e.Device);
		}

		private void RemoveRoutesWithinDomain(DanteDeviceDriver device)
		{
			// The device's NetHost must be a Domain, since the explicit cast throws
			// InvalidCastException otherwise.
			routesUnmaker.UnmakeAllRoutesWithinDomain(((Domain)device.NetHost).Address);
		}
	}
}
