/*
 * Displays a table of every TempestDante environment that MEF composition supplies. The class is
 * exported as an ITempestCommand, so a command level that imports those parts can call CreateCmd
 * to get an ENVironments command. Its action prints a message when no environments were imported.
 * Otherwise it prints one row per environment, showing its name and, as check marks, its
 * availability and enabled features.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.TempestDante;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.Diagnostics
{
    [Export(typeof(ITempestCommand))]
    internal sealed class EnvironmentsCommand : ITempestCommand
    {
        [ImportingConstructor]
        private EnvironmentsCommand([ImportMany] IEnumerable<TempestDanteEnvironment> environments)
        {
            // Copies the imported sequence into an array once at construction, so every invocation
            // reports the same set of environment objects and can check Length directly.
            this.environments = environments.ToArray();
        }

        private readonly TempestDanteEnvironment[] environments;

        /// <summary>
        /// Each boolean flag is converted with ToCheckMarkString for display, and the other columns
        /// read the environment's properties each time the table is built.
        /// </summary>
        static readonly Tabulator<TempestDanteEnvironment> EnvironmentTabulator = new Tabulator<TempestDanteEnvironment>(
            new ColumnDefinition<TempestDanteEnvironment>("name", environment => environment.Name),
            new ColumnDefinition<TempestDanteEnvironment>("available",
                environment => environment.ClientIsAvailable.ToCheckMarkString()),
            new ColumnDefinition<TempestDanteEnvironment>("metering", environment => environment.MeteringIsEnabled.ToCheckMarkString()),
            new ColumnDefinition<TempestDanteEnvironment>("serial", environment => environment.SerialIsEnabled.ToCheckMarkString()),
            new ColumnDefinition<TempestDanteEnvironment>("vendor b'cast",
                environment => environment.VendorBroadcastIsEnabled.ToCheckMarkString()));

        /// <summary>
        /// Explicit interface implementation, so CreateCmd can only be reached through an
        /// ITempestCommand reference.
        /// </summary>
        CmdBase ITempestCommand.CreateCmd()
        {
            return new Cmd("ENVironments", "Displays information about any TempestDante environments.",
                ShowEnvironments);
        }

        private void ShowEnvironments()
        {
            if (environments.Length == 0)
            {
                Console.WriteLine("No TempestDante environments.");
                return;
            }
            // The blank line separates the table from any earlier console output.
            Console.WriteLine();
            Console.WriteLine(EnvironmentTabulator.Tabulate(environments));
        }
    }
}
