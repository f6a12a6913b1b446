/*
 * Implements a CONFigure diagnostics command that prints the current Live Dante Expansion
 * configuration as a table. When the optional VTL count argument is present, it first applies that
 * count through the shared configuration provider. A new Cmd is built each time ICommand.Cmd is
 * read.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using DeviceConfiguration = PRIRORA.LiveDanteExpansion.DualDomain.Config.DeviceConfiguration;

namespace PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics
{
	[Export(typeof(ICommand))]
	public class ConfigurationCommand : ICommand
	{
		private const string CommandName = "CONFigure";

		private const string CommandDescription = "Displays the configuration of the Live Dante Expansion device.";

		private const string VtlCountArgumentName = "Set VTL count";

		private readonly global::LiveDanteExpansion.DualDomain.ComponentOptionsDriveConverter m_configurationProvider;

		[ImportingConstructor]
		private ConfigurationCommand(global::LiveDanteExpansion.DualDomain.ComponentOptionsDriveConverter configurationProvider) { m_configurationProvider = configurationProvider; }

		CmdBase ICommand.Cmd => new Cmd(CommandName, CommandDescription, HandleCommand, new OptionalArgument(VtlCountArgumentName, "The number of VTLs to be configured"));

		private void HandleCommand(UserArgumentValues arguments)
		{
			if (arguments.ArgumentIsPresent(VtlCountArgumentName))
			{
				var argumentValue = default(string);
				arguments.GetValueForArgument(VtlCountArgumentName, out argumentValue);
				var vtlCount = default(int);
				// Non-numeric input prints an error and leaves the configuration unchanged.
				// Numbers outside 0..64 are clamped by the provider, not rejected.
				if (!int.TryParse(argumentValue, out vtlCount))
					Console.WriteLine("Invalid argument.");
				else
					SetVirtualTieLineCount(vtlCount);
			}
			// Runs in every case, so the table shows the configuration as stored after any change,
			// or the current one when none was made.
			PrintConfiguration();
		}

		private void PrintConfiguration()
		{
			var configuration = m_configurationProvider.CloseReference;
			if (configuration == null)
			{
				Console.WriteLine("No Live Dante Expansion configured.");
				return;
			}
			Console.WriteLine("Current configuration: ");
			DeviceConfigurationsPrinter.Print(configuration);
		}

		private void SetVirtualTieLineCount(int vtlCount)
		{
			m_configurationProvider.SetVirtualTieLineCount(vtlCount);
		}
	}
}
