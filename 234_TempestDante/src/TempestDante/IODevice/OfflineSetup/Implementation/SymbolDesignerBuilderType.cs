/*
 * Removes routes when an offline configuration is deleted. The constructor subscribes to
 * ConfigurationDeleted, and the handler asks the local client routes unmaker to unmake every route
 * within the domain of the deleted device's network address. Unlike the grouping handler, it does
 * not skip a null device, so the event must carry one. One shared instance is exported as an
 * offline-setup init component.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IOfflineSetupInitComponent))]
	internal sealed class SymbolDesignerBuilderType : IOfflineSetupInitComponent
	{
		private readonly LocalClientRoutesUnmaker routesUnmaker;

		[ImportingConstructor]
		private SymbolDesignerBuilderType(IConfiguresOfflineDevices offlineDevices, LocalClientRoutesUnmaker routesUnmaker)
		{
			this.routesUnmaker = routesUnmaker;
			offlineDevices.ConfigurationDeleted += new EventHandler<ConfigurationEventArgs>(this.OnConfigurationDeleted);
		}

		private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
		{
			this.UnmakeRoutes(e.Device);
		}

		private void UnmakeRoutes(DanteDeviceDriver device)
		{
			this.routesUnmaker.UnmakeAllRoutesWithinDomain(device.NetHost.Address);
		}
	}
}
