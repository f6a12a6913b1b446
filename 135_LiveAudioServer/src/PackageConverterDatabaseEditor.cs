/*
 * Bootstrap part that runs only on TALBEREN. It builds a LiveDanteExpansion device driver from
 * fixed settings and puts the driver's network host into the DDR group of the domains manager. The
 * constructor stores the driver builder and then calls CreateDeviceDriver, which needs that
 * builder set first.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Construction;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class PackageConverterDatabaseEditor : ServerBootstrapComponent
	{
		private readonly IBuildsDeviceDriversFromSettings driverBuilder;
		private DanteDeviceDriver deviceDriver;

		[ImportingConstructor]
		private PackageConverterDatabaseEditor(IBuildsDeviceDriversFromSettings driverBuilder, BlacklightPortDriversManager portDriversManager)
		{
			// Outside TALBEREN this part does nothing, and driverBuilder stays null.
			if (!TalberenUtils.EnvironmentIsTalberen)
			{
				return;
			}

			this.driverBuilder = driverBuilder;
			deviceDriver = null;

			CreateDeviceDriver();
		}

		private static DeviceSettings CreateDeviceSettings(LiveDanteExpansionDeviceClassification deviceClassification)
		{
			// The settings are named TALBEREN LDE and marked as not autodetected.
			PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");
			return new DeviceSettings
			{
				Classification = deviceClassification, Name = "TALBEREN LDE", WasAutodetected = false
			};
		}

		private DomainsManager DomainsManager
		{
			// Read from CoreComponentsImporter on every access rather than cached.
			get { return CoreComponentsImporter.DomainsManager; }
		}

		private void CreateDeviceDriver()
		{
			// The null check keeps repeated calls from building a second driver.
			if (deviceDriver == null)
			{
				var driver = driverBuilder.BuildDeviceDriverFromSettings(CreateDeviceSettings(LiveDanteExpansionDeviceClassification.Instance));

				if (driver == null)
				{
					// A null build result is fatal, because the server cannot run on TALBEREN without
					// this driver.
					throw new ApplicationException("Failed to create Live Dante Expansion driver on TALBEREN");
				}

				deviceDriver = driver;
				// Grouping happens only after a non-null driver is stored, and it uses that
				// driver's NetHost address.
				DomainsManager.AssignToGroup(driver.NetHost.Address, new GroupingID("DDR"));
			}
		}
	}
}
