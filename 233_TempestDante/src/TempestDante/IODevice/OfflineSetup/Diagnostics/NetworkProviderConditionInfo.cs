using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
	/// <summary>
	/// Base class for offline setup diagnostic commands.
	/// </summary>
	internal abstract class NetworkProviderConditionInfo
	{
		/// <summary>
		/// Shared argument names, used both when declaring arguments in BuildCmd and when reading
		/// their values, so both sides must stay identical.
		/// </summary>
		public const string wrapperSet = "uid";
		public const string outputDisposed = "device";

		private PRIRORA.TempestDante.IODevice.DeviceDriverLookup deviceDriverLookup;
		private IConfiguresOfflineDevices offlineDevicesConfig;

		/// <summary>
		/// Filled by property import after construction, so these are null inside derived importing
		/// constructors; use them only from command handlers.
		/// </summary>
		[Import]
		public PRIRORA.TempestDante.IODevice.DeviceDriverLookup DeviceDriverLookup
		{
			get { return this.deviceDriverLookup; }
			private set { this.deviceDriverLookup = value; }
		}

		[Import]
		public IConfiguresOfflineDevices OfflineDevicesConfig
		{
			get { return this.offlineDevicesConfig; }
			private set { this.offlineDevicesConfig = value; }
		}

		/// <summary>
		/// Takes the standard UID parameter and returns the specified instance.
		/// </summary>
		/// <param name="arguments">Command line arguments.</param>
		/// <returns>Specified instance, or <see langword="null"/> if it could not be obtained.</returns>
		protected ISpecifiesOfflineDevice GetSpecifiedConfiguration(UserArgumentValues arguments)
		{
			int uid;
			if (!arguments.GetInt32ValueForArgument(NetworkProviderConditionInfo.wrapperSet, out uid))
			{
				return null;
			}

			// UIDs above 65535 or negative find no configuration rather than being truncated onto
			// other configurations.
			ISpecifiesOfflineDevice config = uid < ushort.MinValue || uid > ushort.MaxValue ? null : this.OfflineDevicesConfig.GetOfflineDeviceConfiguration((ushort)uid);
			if (config == null)
			{
				System.Console.WriteLine("Failed to obtain an offline device configuration for {0}.", uid);

				return null;
			}

			return config;
		}

		/// <summary>
		/// Takes the standard device parameter and resolves it to a Dante device.
		/// </summary>
		/// <param name="arguments">Command line arguments.</param>
		/// <returns>Dante device driver, or <see langword="null"/> if it could not be resolved.</returns>
		protected DanteDeviceDriver ResolveSpecifiedDevice(UserArgumentValues arguments)
		{
			string deviceName;
			if (!arguments.GetValueForArgument(NetworkProviderConditionInfo.outputDisposed, out deviceName))
			{
				return null;
			}

			// Only the first match is used when the name matches several drivers; the true flag's
			// meaning lies with the lookup.
			DanteDeviceDriver driver = DeviceDriverLookup.GetDeviceDrivers(deviceName, true).FirstOrDefault();
			if (driver == null)
			{
				System.Console.WriteLine("Failed to resolve \"{0}\" to a Dante device driver.", deviceName);

				return null;
			}

			// Prints the resolution before any change is made, so the operator can see which
			// device was picked when several matched.
			System.Console.WriteLine("Resolved \"{0}\" to {1}...", deviceName, driver);

			return driver;
		}
	}
}
