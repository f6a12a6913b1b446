/*
 * Generic base for commands that list the modules of one event as a table. The constructor
 * registers the command with a verbose switch. When it runs, the subclass's ConnectDatabase
 * supplies the module collection for the bound event. A null collection prints an error with the
 * event id. Otherwise the collection is tabulated, and the switch's presence is passed as the
 * verbose flag.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    abstract class DomainResolverEditorSerializer<TModule, TType> : QueueSetEditorSerializer where TModule: EventModule<TType>
    {
        /// <summary>
        /// VerboseArgument is declared below but is static, so its initializer has already run when
        /// any instance is constructed.
        /// </summary>
        protected DomainResolverEditorSerializer(String name, String help, CmdLevel level, int uniqueId)
            : base(level, uniqueId, name, help, VerboseArgument)
        {
        }

        /// <summary>
        /// The first column set shows id and type. The second, with uid and rid, is handed to
        /// Tabulator together with the verbose flag.
        /// </summary>
        private static readonly Tabulator<TModule> ModuleTable = new Tabulator<TModule>(
            new ColumnDefinition<TModule>[]
            {
                new ColumnDefinition<TModule>("idx", t => t.UniqueId),
                new ColumnDefinition<TModule>("type", t => t.Type)
            },
            new ColumnDefinition<TModule>[]
            {
                new ColumnDefinition<TModule>("uid", t => t.UniqueId),
                new ColumnDefinition<TModule>("rid", t => t.RoutingId)
            });
        
        private static readonly Argument VerboseArgument = new SwitchArgument('v', "verbose", "Print verbose information instead of summaries.");        

        protected override void ViewServer(UserArgumentValues args)
        {
            // Read once into a local, so the lookup behind the property runs a single time per
            // command.
            BuilderProviderEditorSerializer<TType, TModule> modules = ConnectDatabase;

            if (modules == null)
            {
                Console.WriteLine("Error retrieving modules for UID {0}, try a refresh of the EventManager diagnostics", parentUri);
            }
            else
            {
                bool verbose = args.ArgumentIsPresent(VerboseArgument.Name);
                Console.WriteLine(ModuleTable.Tabulate(modules, verbose));
            }
        }

        /// <summary>
        /// Must return null when the event cannot be found; ViewServer depends on that to print its
        /// error.
        /// </summary>
        protected abstract BuilderProviderEditorSerializer<TType, TModule> ConnectDatabase { get; }
    }
}
