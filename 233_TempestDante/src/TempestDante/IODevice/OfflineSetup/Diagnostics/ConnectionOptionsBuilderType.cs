/*
 * Registers a shared console command, exported through MEF, that prints a table of every device
 * classification the injected provider reports as supported. Each row shows the classification's
 * name, its model ids joined with commas, and a check mark for whether it is generic.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
	[Export(typeof(IOfflineSetupCommand)), PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ConnectionOptionsBuilderType : IOfflineSetupCommand
	{
		/// <summary>
		/// Holds the injected provider, set once by the constructor and read each time the command
		/// runs.
		/// </summary>
		readonly SupportedDeviceClassificationsProvider categoryCollection;

		/// <summary>
		/// MEF calls this private constructor and passes in the provider from the container.
		/// </summary>
		[ImportingConstructor]
		private ConnectionOptionsBuilderType( SupportedDeviceClassificationsProvider parentName )
		{
			categoryCollection = parentName;
		}

		CmdBase IOfflineSetupCommand.BuildCmd()
		{
			return new Cmd( "SupportedContracts", "Prints all supported device link contracts.", ChangeNode );
		}// ()

		private void ChangeNode()
		{
			// Each column's accessor below turns one classification into that column's cell value;
			// the whole table is built and written in one call.
			Console.WriteLine( new Tabulator<DanteDeviceClassification>( new[]
			                                                             {
					new ColumnDefinition<DanteDeviceClassification>( "name", ViewGroup ),
					new ColumnDefinition<DanteDeviceClassification>( "model ids", DetachContext ),
					new ColumnDefinition<DanteDeviceClassification>( "generic", UncheckDisk )
			                                                             } )
				.Tabulate( categoryCollection.AllSupportedDeviceClassifications, false ) );
		}// ()

		static object ViewGroup( DanteDeviceClassification parentName ) => parentName.Name;
		/// <summary>
		/// Joins the model ids with a comma and a space, so two ids appear as one cell, such as "a,
		/// b".
		/// </summary>
		static object DetachContext( DanteDeviceClassification parentName ) => parentName.ModelIds.AsString( false, false, ", " );
		static object UncheckDisk( DanteDeviceClassification parentName ) => parentName.IsGeneric.ToCheckMarkString();
	}// type
}// namespace
