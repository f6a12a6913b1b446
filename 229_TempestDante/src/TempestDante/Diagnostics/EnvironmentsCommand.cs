/*
 * Provides the "ENVironments" diagnostic command, which prints a table of the TempestDante
 * environments collected by composition. The environments are copied into an array once at
 * construction. A static Tabulator defines four check-mark columns that are applied to each
 * environment row when the command runs.
 */
#region

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.TempestDante;

#endregion

namespace PRIRORA.TempestDante.Diagnostics
{
	[Export(typeof ( ITempestCommand ))]
	internal sealed class EnvironmentsCommand : ITempestCommand
	{
		readonly TempestDanteEnvironment[] environments;

		/// <summary>
		///     Creates an instance of <see cref="EnvironmentsCommand" />.
		/// </summary>
		/// <param name="environments">The exported collection of Tempest environments that are active.</param>
		[ImportingConstructor]
		private EnvironmentsCommand([ImportMany] IEnumerable<TempestDanteEnvironment> environments)
		{
			// The imported sequence is enumerated only here, so later displays show the
			// environments present at construction time.
			this.environments = environments.ToArray();
		}

		static readonly Tabulator<TempestDanteEnvironment> environmentTable = new Tabulator<TempestDanteEnvironment>(
			new ColumnDefinition<TempestDanteEnvironment>(
				"available",
				// ReSharper disable once StringLiteralTypo
				environment => DanteAPI.ConMonClientExists.ToCheckMarkString() ),
			new ColumnDefinition<TempestDanteEnvironment>(
				"metering",
				environment => environment.MeteringIsEnabled.ToCheckMarkString() ),
			new ColumnDefinition<TempestDanteEnvironment>(
				"serial",
				environment => environment.SerialIsEnabled.ToCheckMarkString() ),
			new ColumnDefinition<TempestDanteEnvironment>(
				"vendor b'cast",
				// ReSharper disable once StringLiteralTypo
				environment => environment.VendorBroadcastIsEnabled.ToCheckMarkString() ) );


		/// <summary>
		///     Creates the command that lists the active environments.
		/// </summary>
		CmdBase ITempestCommand.GetCommand()
			=> new Cmd( "ENVironments", "Displays information about any TempestDante environments.", DisplayEnvironments );


		void DisplayEnvironments()
		{
			// With no environments, a message is printed instead of an empty table.
			if ( environments.Length == 0 )
			{
				System.Console.WriteLine( "No TempestDante environments." );
				return;
			}

			System.Console.WriteLine();
			System.Console.WriteLine( environmentTable.Tabulate( environments ) );
		}
	}
}
