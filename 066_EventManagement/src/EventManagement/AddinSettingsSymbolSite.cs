/*
 * Generic base for list commands: a derived class supplies the modules through UncheckAssembly,
 * and ChangeCommand prints them as a table, passing the -v/--verbose switch on to the tabulator. A
 * null list is reported as an error that names activeSession as the UID instead of printing a
 * table.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using System;
using System.Collections.Generic;

namespace EventManagement
{
    abstract class AddinSettingsSymbolSite<TModule, TType> : ReferenceAttributeSymbolSite where TModule: PRIRORA.EventManagement.EventModule<TType>
    {
        /// <summary>
        /// Two column arrays are given, and which ones appear depends on the verbose flag handed to
        /// Tabulate; idx and uid both read UniqueId.
        /// </summary>
        private static readonly Tabulator<TModule> ModuleTable =
            new Tabulator<TModule>(new ColumnDefinition<TModule>[] {
                new ColumnDefinition<TModule>("idx", t => t.UniqueId),
                new ColumnDefinition<TModule>("type", t => t.Type)},
                new ColumnDefinition<TModule>[] {
                    new ColumnDefinition<TModule>("uid", t => t.UniqueId),
                    new ColumnDefinition<TModule>("rid", t => t.RoutingId)});

        private readonly static Argument VerboseArgument =
            new SwitchArgument('v', "verbose", "Print verbose information instead of summaries.");

        protected AddinSettingsSymbolSite(string name, string helpText, CmdLevel level, int uniqueId)
            : base(level, uniqueId, name, helpText, new Argument[] { VerboseArgument })
        {
        }

        /// <summary>
        /// Returning null signals that the modules could not be fetched, and ChangeCommand checks
        /// for this before tabulating.
        /// </summary>
        protected abstract List<TModule> UncheckAssembly { get; }

        protected override void ChangeCommand(UserArgumentValues arguments)
        {
            List<TModule> allModules = UncheckAssembly;

            if (allModules == null)
            {
                Console.WriteLine("Error retrieving modules for UID {0}, try a refresh of the EventManager diagnostics", activeSession);
                return;
            }

            bool verbose = arguments.ArgumentIsPresent(VerboseArgument.Name);
            Console.WriteLine(ModuleTable.Tabulate(allModules, verbose));
        }
    }
}
