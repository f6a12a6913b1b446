/*
 * Supplies the ENVironments command and is exported as an ICommandGroup, so the Tempest level
 * imports it. MEF passes every exported TempestDanteEnvironment to the private constructor, which
 * stores them. When run, the command prints one table row per environment showing its name and
 * four flags as check marks. If no environments were imported, it prints a message instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.Diagnostics
{
    [Export(typeof(ICommandGroup))]
    internal sealed class TempestDanteEnvironmentGroup : ICommandGroup
    {
        private readonly TempestDanteEnvironment[] environments;

        [ImportingConstructor]
        private TempestDanteEnvironmentGroup([ImportMany] IEnumerable<TempestDanteEnvironment> environments)
        {
            // ToArray copies the imported sequence once, so every later run of the command lists
            // the same fixed set.
            this.environments = environments.ToArray();
        }

        CmdBase ICommandGroup.CommandGroupCmd()
        {
            return new Cmd("ENVironments", "Displays information about any TempestDante environments.", EnvironmentsCmd);
        }

        private void EnvironmentsCmd()
        {
            if (!environments.Any())
            {
                Console.WriteLine("No TempestDante environments.");
                return;
            }

            // The blank line separates the table from the preceding console output.
            Console.WriteLine();
            Console.WriteLine(TabulatorForEnvironments.Tabulate(environments, false));
        }

        /// <summary>
        /// Built once; ToCheckMarkString turns each boolean flag into a check-mark string for its
        /// column.
        /// </summary>
        private static readonly Tabulator<TempestDanteEnvironment> TabulatorForEnvironments =
            new Tabulator<TempestDanteEnvironment>(
                new ColumnDefinition<TempestDanteEnvironment>("name", environment => environment.Name),
                new ColumnDefinition<TempestDanteEnvironment>("available", environment => environment.ClientIsAvailable.ToCheckMarkString()),
                new ColumnDefinition<TempestDanteEnvironment>("metering", environment => environment.MeteringIsEnabled.ToCheckMarkString()),
                new ColumnDefinition<TempestDanteEnvironment>("serial", environment => environment.SerialIsEnabled.ToCheckMarkString()),
                new ColumnDefinition<TempestDanteEnvironment>("vendor b'cast", environment => environment.VendorBroadcastIsEnabled.ToCheckMarkString()));
    }
}
