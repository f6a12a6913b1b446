/*
 * Supplies the base classes that turn a per-event action into an interpreter command. Each
 * constructor stores the ids and at once adds a Cmd to the given parent level, bound to the
 * subclass's Command override, so creating an instance is enough to register it.
 * PluginHelperDriveConverter builds on this to print an event's modules as a table. It takes the
 * module list from its subclass through Aggregate and reads an optional verbose switch from the
 * user's arguments.
 */
using System;
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    #region EventCommandDriveConverter
    abstract class EventCommandDriveConverter
    {
        protected readonly int rid;
        protected abstract void Command(UserArgumentValues input);

        internal EventCommandDriveConverter(CmdLevel parent,
            int rid,
            string name,
            string descriptor,
            params Argument[] pargs)
        {
            this.rid = rid;
            // Only the delegate is bound here. Command runs later, when the user invokes the
            // command, by which time the subclass constructor has finished.
            parent.AddCmd(new Cmd(name, descriptor, new CmdArgsDelegate(Command), pargs));
        }
    }
    #endregion

    #region EventModuleCommandDriveConverter
    abstract class EventModuleCommandDriveConverter
    {
        protected readonly int rid;
        /// <summary>
        /// Module id kept beside the event id, so a subclass can address one module within the
        /// event.
        /// </summary>
        protected readonly int moduleRid;
        protected abstract void Command(UserArgumentValues input);

        protected EventModuleCommandDriveConverter(CmdLevel parent,
            int rid,
            int moduleRid,
            string name,
            string descriptor,
            params Argument[] pargs)
        {
            this.rid = rid;
            this.moduleRid = moduleRid;
            parent.AddCmd(new Cmd(name, descriptor, new CmdArgsDelegate(Command), pargs));
        }
    }
    #endregion

    #region PluginHelperDriveConverter
    abstract class PluginHelperDriveConverter<T, U> : EventCommandDriveConverter
        where T : EventModule<U>
    {
        /// <summary>
        /// Shared by every instance of the same closed generic type. The idx/type pair and the
        /// uid/rid pair are handed to Tabulate together with the verbose flag, which decides the
        /// output form.
        /// </summary>
        protected static readonly Tabulator<T> destinationTabulator = new Tabulator<T>(
            new[]
            {
                new ColumnDefinition<T>(
                    "idx",
                    eventDestination => eventDestination.UniqueId),
                new ColumnDefinition<T>(
                    "type",
                    eventDestination => eventDestination.Type)
            },
            new[]
            {
                new ColumnDefinition<T>(
                    "uid",
                    eventDestination => eventDestination.UniqueId),
                new ColumnDefinition<T>(
                    "rid",
                    eventDestination => eventDestination.RoutingId)
            });

        /// <summary>
        /// The only argument each listing command accepts; Command also uses its Name to test
        /// whether the user gave it.
        /// </summary>
        private static readonly Argument verboseArg = new SwitchArgument('v',
            "verbose",
            "Print verbose information instead of summaries.");

        /// <summary>
        /// Subclasses return the modules to list, or null when they cannot be found.
        /// </summary>
        protected abstract List<T> Aggregate { get; }

        protected PluginHelperDriveConverter(string name,
            string descriptor,
            CmdLevel parent,
            int rid)
            : base(parent, rid, name, descriptor, verboseArg)
        { }


        protected override void Command(UserArgumentValues input)
        {
            List<T> modules = Aggregate;

            // A null list is reported, not tabulated; with the destination lister this happens
            // when no event has the id.
            if (modules == null)
            {
                Console.WriteLine("Error retrieving modules for UID {0}, try a refresh of the EventManager diagnostics", rid);
                return;
            }

            bool verbose = input.ArgumentIsPresent(verboseArg.Name);

            Console.WriteLine(destinationTabulator.Tabulate(modules, verbose));
        }
    }

    #endregion
}
