/*
 * Lists the modules of one Event as a table, for subclasses that each supply the module collection
 * to show. When the command runs, OrderToolbar fetches the collection through the abstract
 * CopyConnection property. If that is null it prints an error and stops; otherwise it prints the
 * table in summary or verbose form according to the -v switch. The column definitions and the
 * switch are static, so all instances of one closed generic type share them.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using System;

namespace EventManagement
{
    /// <summary>
    /// Base of Source and Destination tables.
    /// </summary>
    /// <typeparam name="Module">The EventModule derived type that is to be managed by the table.</typeparam>
    /// <typeparam name="enumEvent">The enumerated type of Events that the EventModule manages.</typeparam>
    internal abstract class ActivatorQueueMethodTree<Module, enumEvent> : TextFileSettingsMethodTree where Module : PRIRORA.EventManagement.EventModule<enumEvent>
    {
        /// <summary>
        /// The verbose switch is the only argument each derived command accepts; static fields are
        /// initialised before any instance is built, so it is already set here.
        /// </summary>
        protected ActivatorQueueMethodTree(string name, string description, CmdLevel outputCollection, int childWrapper) : base(outputCollection, childWrapper, name, description, new Argument[] { verbose })
        {
        }

        private static readonly Tabulator<Module> moduleTable = new Tabulator<Module>
        (
            new ColumnDefinition<Module>[]
            {
                new ColumnDefinition<Module>("idx", (row) => row.UniqueId),
                new ColumnDefinition<Module>("type", (row) => row.Type)
            },
            new ColumnDefinition<Module>[]
            {
                new ColumnDefinition<Module>("uid", (row) => row.UniqueId),
                new ColumnDefinition<Module>("rid", (row) => row.RoutingId)
            }
        );

        private static readonly Argument verbose = new SwitchArgument('v', "verbose", "Print verbose information instead of summaries.");

        protected abstract VectorDesignerMethodTree<enumEvent, Module> CopyConnection { get; }

        protected override void OrderToolbar(UserArgumentValues arguments)
        {
            VectorDesignerMethodTree<enumEvent, Module> modules = CopyConnection;
            if (modules == null)
            {
                Console.WriteLine("Error retrieving modules for UID {0}, try a refresh of the EventManager diagnostics", this.outputCollection);
                return;
            }

            bool verboseRequested = arguments.ArgumentIsPresent(verbose.Name);

            Console.WriteLine(moduleTable.Tabulate(modules, verboseRequested));
        }
    }
}
