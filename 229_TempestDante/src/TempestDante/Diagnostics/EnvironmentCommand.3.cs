/*
 * Displays the current TempestDante environment settings in the console as a one-row table of
 * check marks. MEF supplies the environment through the private importing constructor.
 * CreateCommand wraps Execute in an "ENVironment" command. Execute either reports that there is no
 * environment or tabulates it using a column set shared by every instance.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using static System.Console;
namespace PRIRORA.TempestDante.Diagnostics
{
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
        /// The columns are built once for the type, and each one turns a boolean into a check-mark
        /// string. The "available" column ignores its row and reads the static
        /// DanteAPI.ConMonClientExists flag instead.
        /// </summary>
        private static readonly Tabulator<TempestDanteEnvironment> s_tabulator = new Tabulator<TempestDanteEnvironment>(new[] {
            new ColumnDefinition<TempestDanteEnvironment>("available", (environment) => DanteAPI.ConMonClientExists.ToCheckMarkString()),
            new ColumnDefinition<TempestDanteEnvironment>("metering", (environment) => environment.MeteringIsEnabled.ToCheckMarkString()),
            new ColumnDefinition<TempestDanteEnvironment>("serial", (environment) => environment.SerialIsEnabled.ToCheckMarkString()),
            new ColumnDefinition<TempestDanteEnvironment>("vendor b'cast", (environment) => environment.VendorBroadcastIsEnabled.ToCheckMarkString()) });

        public CmdBase CreateCommand()
        {
            return new Cmd("ENVironment", "Displays information about the TempestDante environment.", Execute);
        }

        private void Execute()
        {
            PriroraAssert.Assert(m_tempestDanteEnvironment != null, "EnvironmentCommand: m_tempestDanteEnvironment is null");
            if (m_tempestDanteEnvironment == null)
            {
                WriteLine("No TempestDante environment.");
                return;
            }
            WriteLine();
            // The environment is wrapped in a one-element array because Tabulate takes a set of
            // rows, so the table has exactly one row.
            WriteLine(s_tabulator.Tabulate(new[] { m_tempestDanteEnvironment }, false));
        }
    }
}
