/*
 * Shared MEF part that supplies DanteDeviceDriver instances for offline setup. LoadActivity reuses
 * the driver that DeviceDriverLookup finds for the settings and applies the settings to it,
 * building a new driver only when none is found. Both IncreaseAction overloads always build a new
 * driver; the Classification overload first creates settings with a name no known device uses.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
	using Construction;
	using NetworkTypes.IODevice;
	using System.ComponentModel.Composition;
	using System.Linq;

	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class IconAttributeActivityService
	{
		private readonly IBuildsDeviceDriversFromSettings driverBuilder;
		private readonly TempestDante.IODevice.DeviceDriverLookup deviceLookup;

		[ImportingConstructor]
		private IconAttributeActivityService(TempestDante.IODevice.DeviceDriverLookup deviceLookup, IBuildsDeviceDriversFromSettings driverBuilder)
		{
			this.driverBuilder = driverBuilder;
			this.deviceLookup = deviceLookup;
		}

		public TempestDante.IODevice.DanteDeviceDriver LoadActivity(DeviceSettings settings)
		{
			TempestDante.IODevice.DanteDeviceDriver deviceDriver = deviceLookup.GetDeviceDriver(settings);

			if (deviceDriver == null)
			{
				return driverBuilder.BuildDeviceDriverFromSettings(settings);
			}
			// The existing driver is updated in place, and the result of ApplySettings is not
			// checked here.
			deviceDriver.ApplySettings(0, settings);
			return deviceDriver;
		}

		public TempestDante.IODevice.DanteDeviceDriver IncreaseAction(DeviceSettings settings)
		{
			return driverBuilder.BuildDeviceDriverFromSettings(settings);
		}

		public TempestDante.IODevice.DanteDeviceDriver IncreaseAction(Classification classification)
		{
			var name = CreateUniqueName(classification);
			var settings = new DeviceSettings
			{
				Classification = classification,
				Name = name
			};
			return driverBuilder.BuildDeviceDriverFromSettings(settings);
		}

		private string CreateUniqueName(Classification classification)
		{
			string[] existingNames = deviceLookup.AllDevices.Select(device => device.Name).ToArray();
			string prefix = classification.DefaultName + "-";
			// Takes the first DefaultName-N, counting up from 1, that is absent from the name
			// snapshot; with X-1 and X-3 taken, the result is X-2. The comparison is
			// case-sensitive.
			return Enumerable.Range(1, int.MaxValue).Select(index => prefix + index).First(name => !existingNames.Contains(name));
		}
	}
}
