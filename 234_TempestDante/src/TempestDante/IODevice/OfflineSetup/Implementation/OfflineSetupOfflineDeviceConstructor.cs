/*
 * Produces device drivers for offline setups from settings or from a classification. PublishLine
 * reuses a driver already known for the settings, reapplying the settings to it, and otherwise
 * builds one. Both RebuildServer overloads always build. Building runs as an action on the device
 * integration queue while the calling thread blocks for up to 10 seconds, then rethrows a timeout
 * or a builder failure as an exception.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class OfflineSetupOfflineDeviceConstructor
	{
		private readonly IBuildsDeviceDriversFromSettings driverBuilder;

		[ImportingConstructor]
		private OfflineSetupOfflineDeviceConstructor([Import] IBuildsDeviceDriversFromSettings driverBuilder)
		{
			this.driverBuilder = driverBuilder;
		}

		public DanteDeviceDriver PublishLine(DeviceSettings deviceSettings)
		{
			PriroraAssert.Assert(deviceSettings != null, "deviceSettings != null");
			DanteDeviceDriver device = DeviceDriverLookup.Instance.GetDeviceDriver(deviceSettings);
			if (device != null)
			{
				device.ApplySettings(0, deviceSettings);
				return device;
			}
			return BuildDeviceDriver(deviceSettings);
		}

		public DanteDeviceDriver RebuildServer(DeviceSettings deviceSettings)
		{
			PriroraAssert.Assert(deviceSettings != null, "deviceSettings != null");
			return BuildDeviceDriver(deviceSettings);
		}

		public DanteDeviceDriver RebuildServer(Classification classification)
		{
			// The generated settings carry only the classification and a name not used by any
			// existing driver.
			string name = CreateUniqueName(classification);
			DeviceSettings settings = new DeviceSettings
			{
				Classification = classification,
				Name = name
			};
			return BuildDeviceDriver(settings);
		}

		private DanteDeviceDriver BuildDeviceDriver(DeviceSettings deviceSettings)
		{
			DanteDeviceDriver builtDevice = null;
			Exception buildError = null;
			// finished counts the two parties, the queued action and the waiting caller, and
			// whichever brings it to 2 disposes the event. Example: on timeout the caller reaches
			// 1 and returns, then the late action sets the event, reaches 2 and disposes it.
			int finished = 0;
			AutoResetEvent built = new AutoResetEvent(false);
			DeviceIntegrationQueue.Instance.EnqueueAction(delegate
			{
				try
				{
					builtDevice = driverBuilder.BuildDeviceDriverFromSettings(deviceSettings);
				}
				catch (Exception ex)
				{
					buildError = ex;
				}
				finally
				{
					built.Set();
					if (Interlocked.Increment(ref finished) == 2)
					{
						built.Dispose();
					}
				}
			});
			// The wait is 10,000 ms. After a timeout the queued build may still run, but its
			// result and error are no longer read.
			bool signalled = built.WaitOne(10000);
			if (Interlocked.Increment(ref finished) == 2)
			{
				built.Dispose();
			}
			if (!signalled)
			{
				throw new TimeoutException("Timed out building a DanteDeviceDriver from " + deviceSettings);
			}
			if (buildError != null)
			{
				throw new InvalidOperationException("Failed building a DanteDeviceDriver from " + deviceSettings, buildError);
			}
			return builtDevice;
		}

		private string CreateUniqueName(Classification classification)
		{
			PriroraAssert.Assert(classification != null, "danteDeviceClassification != null");
			string[] existingNames = DeviceDriverLookup.Instance.AllDevices.Select((DanteDeviceDriver device) => device.Name).ToArray();
			string prefix = classification.DefaultName + "-";
			// Takes the lowest positive suffix not already used as a driver name. Example: with
			// prefix Foo- and existing names Foo-1 and Foo-3, the result is Foo-2.
			return Enumerable.Range(1, int.MaxValue)
				.Select((int index) => prefix + index)
				.First((string name) => !existingNames.Contains(name));
		}
	}
}
