/*
 * Builds the "Tempest" diagnostics command level and its "ENVironment" command, which prints the
 * TempestDante environment's flags as a one-row check-mark table. MEF supplies the environment to
 * EnvironmentCommand and then injects that command into the shared TempestCommandLevel. Its
 * constructor adds the environment command and then the service discovery sub-level. The level is
 * exported as ICommand and attaches itself to a parent through AddToLevel.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.Diagnostics
{
    [Export]
    internal sealed class EnvironmentCommand 
    {
        [ImportingConstructor]
        EnvironmentCommand([Import] TempestDanteEnvironment tempestDanteEnvironment)
        {
            m_tempestDanteEnvironment = tempestDanteEnvironment;
        }

        public CmdBase CreateCmd()
        {
            return new Cmd("ENVironment", "Displays information about the TempestDante environment.", Execute);
        }

        void Execute()
        {
            // If the assert returns, the null check below prints a message instead of
            // dereferencing null.
            PriroraAssert.Assert(m_tempestDanteEnvironment != null, "EnvironmentCommand: m_tempestDanteEnvironment is null");
            if (m_tempestDanteEnvironment == null)
            {
                Console.WriteLine("No TempestDante environment.");
                return;
            }

            Console.WriteLine();
            // The single environment is wrapped in an array because the tabulator takes a
            // sequence, so the table has exactly one row.
            Console.WriteLine(s_Tabulator.Tabulate(new[] {m_tempestDanteEnvironment}, false));
        }
        readonly TempestDanteEnvironment m_tempestDanteEnvironment;

        /// <summary>
        /// The column set is static and shared; the "available" column ignores the row and reads
        /// DanteAPI.ConMonClientExists.
        /// </summary>
        static readonly Tabulator<TempestDanteEnvironment> s_Tabulator = new Tabulator<TempestDanteEnvironment>(
            new ColumnDefinition<TempestDanteEnvironment>("available", (environment) => DanteAPI.ConMonClientExists.ToCheckMarkString()),
            new ColumnDefinition<TempestDanteEnvironment>("metering", (environment) => environment.MeteringIsEnabled.ToCheckMarkString()),
            new ColumnDefinition<TempestDanteEnvironment>("serial", (environment) => environment.SerialIsEnabled.ToCheckMarkString()),
            new ColumnDefinition<TempestDanteEnvironment>("vendor b'cast", (environment) => environment.VendorBroadcastIsEnabled.ToCheckMarkString())
        );
    }

    [Export(typeof(ICommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TempestCommandLevel : ICommand
    {
        [ImportingConstructor]
        TempestCommandLevel(EnvironmentCommand environmentCommand)
        {
            m_Cmd.AddCmd(environmentCommand.CreateCmd());
            // Unlike the environment command, this sub-level is created directly here rather than
            // imported.
            m_Cmd.AddCmd(new PRIRORA.TempestDante.Diagnostics.ServiceDiscovery.ServiceDiscoveryCommandLevel().CmdLevel);
        }

        public CmdLevel CmdLevel
        {
            get
            {
                PriroraAssert.Assert(m_Cmd != null);
                return m_Cmd;
            }
        }

        /// <summary>
        /// Nests this whole level under the given one, so its commands are reached through
        /// "Tempest".
        /// </summary>
        void ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(m_Cmd);
        }

        /// <summary>
        /// The level is created during field initialization, so it already exists when the
        /// constructor body adds commands to it.
        /// </summary>
        readonly CmdLevel m_Cmd = new CmdLevel("Tempest", "Tempest-based Dante diagnostics.");
    }
}
