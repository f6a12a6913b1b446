/*
 * Implements the SupportedContracts command, which prints every supported Dante device
 * classification as a table. The classifications come from the injected provider, and each row
 * shows the name, the model ids and whether the classification is generic. The command takes no
 * arguments.
 */
using System;

using SolteRen;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
	/// <summary>
	/// Offline setup diagnostic command.
	/// </summary>
	[System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared), System.ComponentModel.Composition.Export(typeof(IOfflineSetupCommand))]
	internal sealed class MethodAttributeConditionInfo : IOfflineSetupCommand
	{
		/// <summary>
		/// This is the source of the classifications listed; it is supplied by MEF through the
		/// importing constructor.
		/// </summary>
		private readonly SupportedDeviceClassificationsProvider supportedClassificationsProvider;

		/// <summary>
		/// Exportable constructor.
		/// </summary>
		/// <param name="supportedClassificationsProvider">Device classifications provider.</param>
		[System.ComponentModel.Composition.ImportingConstructor]
		private MethodAttributeConditionInfo(SupportedDeviceClassificationsProvider supportedClassificationsProvider)
		{
			this.supportedClassificationsProvider = supportedClassificationsProvider;
		}

		#region Implementation of IOfflineSetupCommand

		CmdBase IOfflineSetupCommand.BuildCmd()
		{
			return new Cmd(
				"SupportedContracts",
				"Prints all supported device link contracts.",
				PrintSupportedContracts);
		}

		#endregion

		/// <summary>
		/// Prints all supported classifications as configured.
		/// </summary>
		private void PrintSupportedContracts()
		{
			// The table has three columns. The name is read through the Classification type, the
			// model ids are joined with ", ", and the generic flag is rendered as a check mark.
			// The whole table is written in one console call.
			Console.WriteLine(new Tabulator<DanteDeviceClassification>(
				new ColumnDefinition<DanteDeviceClassification>("name", classification => ((PRIRORA.NetworkTypes.IODevice.Classification)classification).Name),
				new ColumnDefinition<DanteDeviceClassification>("model ids", classification => classification.ModelIds.AsString(false, false, ", ")),
				new ColumnDefinition<DanteDeviceClassification>("generic", classification => classification.IsGeneric.ToCheckMarkString())).Tabulate(this.supportedClassificationsProvider.AllSupportedDeviceClassifications));
		}
	}
}
