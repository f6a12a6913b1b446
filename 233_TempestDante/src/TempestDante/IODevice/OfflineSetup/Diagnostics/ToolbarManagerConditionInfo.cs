using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
	/// <summary>
	/// Displays offline device configuration table.
	/// </summary>
	internal static class ToolbarManagerConditionInfo
	{
		/// <summary>
		/// The first column set forms the summary and the second is added only in verbose mode,
		/// passed as the verbose flag to Tabulate.
		/// </summary>
		private static readonly Tabulator<ISpecifiesOfflineDevice> table = new Tabulator<ISpecifiesOfflineDevice>(
			new[]
			{
				new ColumnDefinition<ISpecifiesOfflineDevice>("id", config => config.Uid),
				new ColumnDefinition<ISpecifiesOfflineDevice>("networked", config => config.IsNetworked.ToCheckMarkString()),
				new ColumnDefinition<ISpecifiesOfflineDevice>("contract", config => config.DeviceLink.Contract),
				new ColumnDefinition<ISpecifiesOfflineDevice>("device name", config => config.DeviceLink.ResolutionData.DeviceName)
			},
			new[]
			{
				new ColumnDefinition<ISpecifiesOfflineDevice>("device id", config => config.DeviceLink.ResolutionData.DeviceId),
				new ColumnDefinition<ISpecifiesOfflineDevice>("ever networked", config => config.WasEverNetworked.ToCheckMarkString()),
				new ColumnDefinition<ISpecifiesOfflineDevice>("ins", config =>
				{
					// A null from GetCapabilityValue leaves the cell empty rather than showing a
					// zero count.
					return ToolbarManagerConditionInfo.GetCapabilityValue(config, capabilities => capabilities.NumInputs);
				}),
				new ColumnDefinition<ISpecifiesOfflineDevice>("outs", config =>
				{
					return ToolbarManagerConditionInfo.GetCapabilityValue(config, capabilities => capabilities.NumOutputs);
				})
			});

		/// <summary>
		/// Gets the ins and outs from the specified Dante device.
		/// </summary>
		/// <param name="config">Offline configuration object.</param>
		/// <param name="selector">Resolution delegate for capabilities case.</param>
		/// <returns>Value of capabilities object, or <see langword="null"/> if any link in the chain is missing.</returns>
		private static object GetCapabilityValue(ISpecifiesOfflineDevice config, Func<Capabilities, int> selector)
		{
			// Walks settings, then linked Dante settings, then capabilities, and returns null at
			// the first missing step so placeholder configurations still print.
			OfflineDeviceSettings settings = config.Settings;
			if (settings == null)
			{
				return null;
			}

			// Linked settings of any other type yield null through the as cast, not an exception.
			DanteDeviceSettings deviceSettings = settings.LinkedDeviceSettings as DanteDeviceSettings;
			if (deviceSettings == null)
			{
				return null;
			}

			Capabilities capabilities = deviceSettings.Capabilities;
			if (capabilities == null)
			{
				return null;
			}

			// Boxed to object so that a real count and an absent value can share one column.
			return selector(capabilities);
		}

		/// <summary>
		/// Prints all offline device configurations.
		/// </summary>
		/// <param name="offlineConfigs">All offline device configurations.</param>
		/// <param name="printVerbose">Print tables in verbose mode.</param>
		public static void ReplaceControl(IEnumerable<ISpecifiesOfflineDevice> offlineConfigs, bool printVerbose = false)
		{
			// Tabulate enumerates the sequence here, so any deferred filters built by the caller
			// run now.
			Console.WriteLine(ToolbarManagerConditionInfo.table.Tabulate(offlineConfigs, printVerbose));
		}
	}
}
