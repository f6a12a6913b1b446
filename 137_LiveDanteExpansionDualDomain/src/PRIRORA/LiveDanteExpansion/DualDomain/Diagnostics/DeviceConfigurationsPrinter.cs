/*
 * Prints device configurations as a console table with device name, channel count and channel
 * offset columns. One static column layout, defined once, is shared by every call.
 */
using System;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;

namespace PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics
{
	public sealed class DeviceConfigurationsPrinter
	{
		private static readonly Tabulator<DeviceConfiguration> ConfigurationsTable = new Tabulator<DeviceConfiguration>(new ColumnDefinition<DeviceConfiguration>("device", r => r.DeviceName), new ColumnDefinition<DeviceConfiguration>("channel count", r => r.ChannelsConfiguration.ChannelCount), new ColumnDefinition<DeviceConfiguration>("channel offset", r => r.ChannelsConfiguration.StartingChannelOffset));

		public static void Print(params DeviceConfiguration[] deviceConfigurations)
		{
			Console.WriteLine(ConfigurationsTable.Tabulate(deviceConfigurations, false));
		}
	}
}
