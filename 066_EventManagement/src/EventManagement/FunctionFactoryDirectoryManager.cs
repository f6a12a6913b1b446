/*
 * Provides a base for commands that print one event's modules as a table, with a -v/--verbose
 * switch. Subclasses supply the module collection. Execute fetches it, prints an error and stops
 * when it is null, and otherwise tabulates it. The table is built from two column sets, idx and
 * type, then uid and rid, and Tabulate is given the verbose flag.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

using PRIRORA.EventManagement;


namespace EventManagement
{
    internal abstract class FunctionFactoryDirectoryManager<TModule, TType> : StoreConverterDirectoryManager where TModule : EventModule<TType>
    {
        /// <summary>
        /// One table exists per closed generic type and is shared by its instances. The idx and uid
        /// columns both show UniqueId.
        /// </summary>
        private static readonly Tabulator<TModule> Table = new Tabulator<TModule>(
            new ColumnDefinition<TModule>[]
            {
                new ColumnDefinition<TModule>("idx", e => e.UniqueId),
                new ColumnDefinition<TModule>("type", e => e.Type)
            },
            new ColumnDefinition<TModule>[]
            {
                new ColumnDefinition<TModule>("uid", e => e.UniqueId),
                new ColumnDefinition<TModule>("rid", e => e.RoutingId)
            }
        );

        private static readonly Argument VerboseArgument = new SwitchArgument('v', "verbose", "Print verbose information instead of summaries.");


        protected FunctionFactoryDirectoryManager(string name, string description, CmdLevel level, int eventUid)
            : base(level, eventUid, name, description, VerboseArgument)
        {
        }


        protected abstract LineOptionsDirectoryManager<TType, TModule> Modules
        {
            get;
        }


        protected override void Execute(UserArgumentValues arguments)
        {
            // Read once into a local so the null check and the tabulation use the same collection.
            LineOptionsDirectoryManager<TType, TModule> modules = Modules;

            if (modules == null)
            {
                Console.WriteLine("Error retrieving modules for UID {0}, try a refresh of the EventManager diagnostics", eventUid);
                return;
            }

            // The switch is looked up by name, so it must match the VerboseArgument registered in
            // the constructor.
            bool verbose = arguments.ArgumentIsPresent(VerboseArgument.Name);
            Console.WriteLine(Table.Tabulate(modules, verbose));
        }
    }
}
