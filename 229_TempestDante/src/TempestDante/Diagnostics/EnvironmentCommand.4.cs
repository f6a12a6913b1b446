/*
 * Builds an "env" command that prints one table row about the TempestDante environment supplied by
 * MEF through the private importing constructor. CreateCmd binds Execute to a Cmd, and Execute
 * passes that environment to a shared static tabulator.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.Diagnostics
{
    /// <summary>This class provides an "env" command.</summary>
	[Export]
	internal sealed class EnvironmentCommand
	{
		private readonly TempestDanteEnvironment m_tempestDanteEnvironment;

        [ImportingConstructor]
		private EnvironmentCommand([Import] TempestDanteEnvironment tempestDanteEnvironment)
		{
			m_tempestDanteEnvironment = tempestDanteEnvironment;
		}

        /// <summary>
        /// The "available" column ignores its row and reads the static DanteAPI.ConMonClientExists;
        /// the other three columns read flags of the row passed in.
        /// </summary>
        private static readonly Tabulator<TempestDanteEnvironment> s_tabulator =
			new Tabulator<TempestDanteEnvironment>(
				new ColumnDefinition<TempestDanteEnvironment>("available", c => DanteAPI.ConMonClientExists.ToCheckMarkString()),
				new ColumnDefinition<TempestDanteEnvironment>("metering", c => c.MeteringIsEnabled.ToCheckMarkString()),
				new ColumnDefinition<TempestDanteEnvironment>("serial", c => c.SerialIsEnabled.ToCheckMarkString()),
				new ColumnDefinition<TempestDanteEnvironment>("vendor b'cast", c => c.VendorBroadcastIsEnabled.ToCheckMarkString()));

        public CmdBase CreateCmd()
		{
			return new Cmd("ENVironment", "Displays information about the TempestDante environment.", Execute);
		}

        private void Execute()
		{
			PriroraAssert.Assert(m_tempestDanteEnvironment != null, "EnvironmentCommand: m_tempestDanteEnvironment is null");

			// Checked again after the assert so that a null environment prints a message instead
			// of reaching the tabulator.
			if (m_tempestDanteEnvironment == null)
			{
				Console.WriteLine("No TempestDante environment.");
				return;
			}

			Console.WriteLine();
			// A one-element array gives the table exactly one data row.
			Console.WriteLine(s_tabulator.Tabulate(new[] {m_tempestDanteEnvironment}, false));
		}
	}
}
