using System;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
	/// <summary>
	/// Manages starting the Live Dante Expansion Driver on TALBEREN platforms initially,
	/// such that the TALBEREN USB can be used in place of the Tempest USB for RehearseMode.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class TemplateOptionsDirectoryManager : ServerBootstrapComponent
	{
		[ImportingConstructor]
		private TemplateOptionsDirectoryManager(OfflineDeviceDriversBuilder offlineDeviceDriversBuilder,
													BlacklightPortDriversManager blacklightPortDriversManager)
		{
			// On other platforms nothing is assigned or queued, so the fields stay null.
			if (!TalberenUtils.EnvironmentIsTalberen)
				return;

			driversBuilder = offlineDeviceDriversBuilder;
			liveDanteExpansionDriver = null;

			// Creation runs later on the driver operation queue, not during composition.
			QueueDriverCreation();
		}

		/// <summary>
		/// Task which checks if the driver can be created
		/// and instantiates it if so.
		/// </summary>
		private void CreateDriver()
		{
			// The null check makes a repeated run do nothing once a driver exists.
			if (liveDanteExpansionDriver == null)
			{
				DanteDeviceDriver danteDeviceDriver =
					driversBuilder.BuildDeviceDriverFromSettings(GetDeviceSettings(LiveDanteExpansionDeviceClassification.Instance));
				// A builder that returns null is turned into an exception so that failure cannot
				// go unnoticed.
				if (danteDeviceDriver == null)
					throw new ApplicationException("Failed to create Live Dante Expansion driver on TALBEREN");

				liveDanteExpansionDriver = danteDeviceDriver;
				// The new driver's host address is put into the "DDR" group.
				DomainManager.AssignToGroup(danteDeviceDriver.NetHost.Address, new GroupingID("DDR"));
			}
		}

		/// <summary>
		/// Get the Live Dante Expansion Device settings for manually creating a Live Dante Expansion Driver
		/// </summary>
		/// <param name="deviceClassification"></param>
		/// <returns>The device settings for the Live Dante Expansion device.</returns>
		private static DeviceSettings GetDeviceSettings(LiveDanteExpansionDeviceClassification deviceClassification)
		{
			PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");

			var deviceSettings = new DeviceSettings
			{
				Classification = deviceClassification,
				Name = "TALBEREN LDE",
				WasAutodetected = false
			};

			return deviceSettings;
		}

		/// <summary>
		/// Get domain manager.
		/// </summary>
		private DomainsManager DomainManager
		{
			get { return CoreComponentsImporter.DomainsManager; }
		}

		private void QueueDriverCreation()
		{
			DriverOperationQueue.Instance.EnqueueAction(CreateDriver);
		}

		// Fields
		private readonly OfflineDeviceDriversBuilder driversBuilder;
		private DanteDeviceDriver liveDanteExpansionDriver;
	}
}
