using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.Diagnostics
{
	/// <summary>
	/// This is a command that is used to display information about the
	/// TempestDante environment being used by the debugger.
	/// </summary>
	[Export]
	internal sealed class EnvironmentCommand
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		[ImportingConstructor]
		private EnvironmentCommand([Import] TempestDanteEnvironment tempestDanteEnvironment)
		{
			// The field is readonly and set only here, so the null check in ShowEnvironment covers
			// the one place it is assigned.
			this.tempestDanteEnvironment = tempestDanteEnvironment;
		}

		/// <summary>
		/// The table layout used to print the TempestDante environment.
		/// </summary>
		static readonly Tabulator<TempestDanteEnvironment> environmentTabulator = new Tabulator<TempestDanteEnvironment>(

			new ColumnDefinition<TempestDanteEnvironment>("available", environment => DanteAPI.ConMonClientExists.ToCheckMarkString()),
			new ColumnDefinition<TempestDanteEnvironment>("metering", environment => environment.MeteringIsEnabled.ToCheckMarkString()),
			new ColumnDefinition<TempestDanteEnvironment>("serial", environment => environment.SerialIsEnabled.ToCheckMarkString()),
			new ColumnDefinition<TempestDanteEnvironment>("vendor b'cast", environment => environment.VendorBroadcastIsEnabled.ToCheckMarkString())

			);

		/// <summary>
		/// This function builds the command that will be displayed
		/// to the user when they type "ENV" at the command prompt.
		/// </summary>
		/// <returns> The command that will be executed when the user types "ENV". </returns>
		public CmdBase GetCmd()
		{
			// The capitalised prefix "ENV" is the part the user types, which is why the summary
			// speaks of "ENV" rather than the full name.
			return new Cmd("ENVironment", "Displays information about the TempestDante environment.", this.ShowEnvironment);
		}

		/// <summary>
		/// This function is called when the user types "ENV" at the command prompt.
		/// It prints out information about the TempestDante environment.
		/// </summary>
		void ShowEnvironment()
		{
			// The assert flags a missing environment in debug builds, and the check below still
			// guards release builds, where the assert may not stop execution.
			PriroraAssert.Assert(this.tempestDanteEnvironment != null, "EnvironmentCommand: m_tempestDanteEnvironment is null");

			// When the environment is null, the command prints a message instead of throwing, so
			// the console session stays usable.
			if (this.tempestDanteEnvironment == null)
			{
				Console.WriteLine("No TempestDante environment.");
				return;
			}

			Console.WriteLine();
			// The environment is wrapped in a one-element array because the tabulator works on a
			// sequence of rows. The "available" column reads a static API flag and ignores the
			// row.
			Console.WriteLine(environmentTabulator.Tabulate(new TempestDanteEnvironment[] { this.tempestDanteEnvironment }, false));
		}

		/// <summary>
		/// The TempestDante environment being used by the debugger.
		/// </summary>
		readonly TempestDanteEnvironment tempestDanteEnvironment;
	}
}
