/*
 * Implements the REASSIGN offline setup command, which links a named Dante device to an existing
 * offline configuration. The device and the UID are resolved through the shared base class
 * helpers. A device that already has a configuration is refused; otherwise the store is asked to
 * relink, and each outcome is printed to the console.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
	/// <summary>
	/// Offline setup diagnostic command.
	/// </summary>
	[System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared), System.ComponentModel.Composition.Export(typeof(IOfflineSetupCommand))]
	internal sealed class DomainResolverConditionInfo : NetworkProviderConditionInfo, IOfflineSetupCommand
	{
		#region Implementation of IOfflineSetupCommand

		CmdBase IOfflineSetupCommand.BuildCmd()
		{
			return new Cmd(
				"REASSIGN",
				"Replaces the assignment at a given offline device configuration.",
				ReassignDevice,
				new MandatoryArgument(
					NetworkProviderConditionInfo.outputDisposed,
					"Name of the Dante device to be reassigned."),
				new MandatoryArgument(
					NetworkProviderConditionInfo.wrapperSet,
					"UID (int) of the offline device configuration at which an assignment is to be replaced."));
		}

		#endregion

		/// <summary>
		/// Replaces the device assignment at the offline device configuration obtained from the command line.
		/// </summary>
		/// <param name="arguments">Command line arguments.</param>
		private void ReassignDevice(UserArgumentValues arguments)
		{
			// The device is resolved before the UID, so when both are bad only the device failure
			// is reported; the helper prints its own message, so returning silently is enough
			// here.
			var driver = ResolveSpecifiedDevice(arguments);
			if (driver == null)
			{
				return;
			}

			var config = GetSpecifiedConfiguration(arguments);
			if (config == null)
			{
				return;
			}

			// Any existing assignment of this device is refused, including one at the requested
			// configuration itself, so a device is never linked at two configurations.
			var existingConfig = this.OfflineDevicesConfig.GetOfflineDeviceConfiguration(driver);
			if (existingConfig != null)
			{
				Console.WriteLine("Failed: specified device is already assigned at {0}.", existingConfig.Uid);

				return;
			}

			// A false result from the store leaves the configuration as it was and is reported
			// with its UID.
			if (!this.OfflineDevicesConfig.ReassignConfiguration(config.Uid, driver))
			{
				Console.WriteLine("Failed to change link at offline device configuration {0}.", config.Uid);

				return;
			}

			Console.WriteLine("Configured device with offline device configuration {0}.", config.Uid);
		}
	}
}
