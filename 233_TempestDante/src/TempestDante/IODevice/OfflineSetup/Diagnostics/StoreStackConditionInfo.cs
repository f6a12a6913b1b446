/*
 * Implements the PREPare command, which creates a new offline device configuration from a device
 * classification named on the command line. The name, full or partial, is resolved by the injected
 * classifications resolver. On success the store creates the configuration, which is then printed;
 * if the name cannot be resolved, a message is printed and nothing is created.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
	/// <summary>
	/// Offline setup diagnostic command.
	/// </summary>
	[Export(typeof(IOfflineSetupCommand)), PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class StoreStackConditionInfo : NetworkProviderConditionInfo, IOfflineSetupCommand
	{
		/// <summary>
		/// This is both the argument's name in the command and its lookup key when reading the
		/// value.
		/// </summary>
		private const string classificationArgument = "classification";

		/// <summary>
		/// The resolver is supplied through the importing constructor, while the configuration
		/// store comes from the base class's imported property.
		/// </summary>
		private readonly DeviceClassificationsResolver classificationsResolver;

		/// <summary>
		/// Exportable constructor.
		/// </summary>
		/// <param name="classificationsResolver">Device classifications resolver.</param>
		[ImportingConstructor]
		private StoreStackConditionInfo(DeviceClassificationsResolver classificationsResolver)
		{
			this.classificationsResolver = classificationsResolver;
		}

		#region Implementation of IOfflineSetupCommand

		CmdBase IOfflineSetupCommand.BuildCmd()
		{
			return new Cmd(
				"PREPare",
				"Prepares a new offline device configuration with a specified device contract.",
				PrepareConfiguration,
				new MandatoryArgument(
					StoreStackConditionInfo.classificationArgument,
					"Name (full or partial) of the device classification to form the linking contract of the offline configuration."));
		}

		#endregion

		/// <summary>
		/// Prepares a new configuration with the device classification obtained from the argument list.
		/// </summary>
		/// <param name="arguments">Command line arguments.</param>
		private void PrepareConfiguration(UserArgumentValues arguments)
		{
			string classificationName;
			if (!arguments.GetValueForArgument(StoreStackConditionInfo.classificationArgument, out classificationName))
			{
				return;
			}

			// A null result means no classification was resolved, and the method stops before the
			// store is touched.
			DanteDeviceClassification classification = this.classificationsResolver.ResolveNameToClassification(classificationName, true);
			if (classification == null)
			{
				Console.WriteLine("Failed to resolve a valid Dante device classification from \"{0}\".", classificationName);
				
				return;
			}

			// A new configuration is created on every successful call, so repeating the command
			// with the same name prepares further configurations.
			ISpecifiesOfflineDevice config = this.OfflineDevicesConfig.CreateConfiguration(classification);

			// The configuration is printed through its string form.
			Console.WriteLine("Prepared new offline device configuration {0}.", config);
		}
	}
}
