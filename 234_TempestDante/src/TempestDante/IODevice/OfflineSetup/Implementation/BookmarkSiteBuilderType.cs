/*
 * Supplies device drivers for offline setup, using the device lookup for drivers that already
 * exist and the settings-based builder for new ones. AllocateTemplate reuses a known driver and
 * applies the settings to it, or builds one if none is found. Both CheckAction overloads always
 * build a new driver: one from the given settings, the other from a classification plus a
 * generated name.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class BookmarkSiteBuilderType
	{
		private readonly DeviceDriverLookup deviceLookup;

		private readonly IBuildsDeviceDriversFromSettings driverBuilder;

		[ImportingConstructor]
		private BookmarkSiteBuilderType(DeviceDriverLookup deviceLookup, IBuildsDeviceDriversFromSettings driverBuilder)
		{
			this.driverBuilder = driverBuilder;
			this.deviceLookup = deviceLookup;
		}

		public DanteDeviceDriver AllocateTemplate(DeviceSettings settings)
		{
			DanteDeviceDriver danteDeviceDriver = this.deviceLookup.GetDeviceDriver(settings);
			if (danteDeviceDriver == null)
			{
				return this.driverBuilder.BuildDeviceDriverFromSettings(settings);
			}
			// The existing driver is updated in place and returned, so the caller gets the same
			// instance the lookup holds rather than a new one.
			danteDeviceDriver.ApplySettings(0, settings);
			return danteDeviceDriver;
		}

		public DanteDeviceDriver CheckAction(DeviceSettings settings)
		{
			return this.driverBuilder.BuildDeviceDriverFromSettings(settings);
		}

		public DanteDeviceDriver CheckAction(Classification classification)
		{
			string name = this.GenerateUniqueName(classification);
			DeviceSettings deviceSetting = new DeviceSettings()
			{
				Classification = classification,
				Name = name
			};
			return this.driverBuilder.BuildDeviceDriverFromSettings(deviceSetting);
		}

		private string GenerateUniqueName(Classification classification)
		{
			DanteDeviceDriver[] allDevices = this.deviceLookup.AllDevices;
			string[] existingNames = (
				from d in allDevices
				select d.Name).ToArray<string>();
			string prefix = classification.UserFriendlyName + " ";
			// Tries the classification's UserFriendlyName followed by 1, 2, 3 and so on, returning
			// the first candidate that equals no existing driver name. For example, with "Amp 1"
			// and "Amp 3" taken, the result is "Amp 2". The comparison is exact and
			// case-sensitive.
			return (
				from i in Enumerable.Range(1, int.MaxValue)
				select prefix + i into n
				where !existingNames.Contains<string>(n)
				select n).First<string>();
		}
	}
}
