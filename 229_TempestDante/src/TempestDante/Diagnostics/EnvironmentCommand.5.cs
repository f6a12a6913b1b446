/*
 * Builds a console command that prints the injected TempestDante environment as a single-row table
 * of check marks. MEF creates the class through its private importing constructor. CreateCmd wraps
 * Execute in a Cmd, and Execute passes the stored environment to a static tabulator shared by
 * every instance.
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
    [Export]
    internal sealed class EnvironmentCommand
    {
        [ImportingConstructor]
        private EnvironmentCommand([Import] TempestDanteEnvironment tempestDanteEnvironment)
        {
            m_tempestDanteEnvironment = tempestDanteEnvironment;
        }
        private readonly TempestDanteEnvironment m_tempestDanteEnvironment;
        /// <summary>
        /// Each column turns a boolean flag into a check-mark string. The available column ignores
        /// the row and reads the static DanteAPI.ConMonClientExists instead.
        /// </summary>
        private static readonly Tabulator<TempestDanteEnvironment> s_tabulator = new Tabulator<TempestDanteEnvironment>(
            new ColumnDefinition<TempestDanteEnvironment>[] {
            new ColumnDefinition<TempestDanteEnvironment>("available", v => DanteAPI.ConMonClientExists.ToCheckMarkString()),
            new ColumnDefinition<TempestDanteEnvironment>("metering", v => v.MeteringIsEnabled.ToCheckMarkString()),
            new ColumnDefinition<TempestDanteEnvironment>("serial", v => v.SerialIsEnabled.ToCheckMarkString()),
            new ColumnDefinition<TempestDanteEnvironment>("vendor b'cast", v => v.VendorBroadcastIsEnabled.ToCheckMarkString()) });


        public CmdBase CreateCmd()
        {
            return new Cmd("ENVironment", "Displays information about the TempestDante environment.", Execute);
        }
        private void Execute()
        {
            PriroraAssert.Assert(m_tempestDanteEnvironment != null, "EnvironmentCommand: m_tempestDanteEnvironment is null");
            // This check still runs after the assert, so a null environment prints a notice and
            // returns instead of reaching the tabulator.
            if (m_tempestDanteEnvironment == null)
            {
                Console.WriteLine("No TempestDante environment.");
                return;
            }
            Console.WriteLine();
            // The single environment is wrapped in an array so that it becomes the table's only
            // row.
            Console.WriteLine(s_tabulator.Tabulate(new[] { m_tempestDanteEnvironment }, false));
        }
    }
}
