/*
 * Supplies the ListEvents command, which prints every event listed by the event manager as a
 * table. ListEvents turns each uid from BatchBuildContext into its event and passes the resulting
 * list, with the verbose flag, to a shared tabulator. The first column set holds index, name and
 * type. The second holds uid, routing id, source and destination counts, and trigger type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;


namespace EventManagement
{
    internal class PathOptionsDirectoryManager
    {
        private const string CommandName = "ListEvents";
        private const string CommandDescription = "List Events in the EventManager.";

        /// <summary>
        /// The idx column calls OpenToolbox for each row, so it shows the same index that Refresh
        /// uses to name the E levels.
        /// </summary>
        private static readonly Tabulator<PRIRORA.EventManagement.Event> Table = new Tabulator<PRIRORA.EventManagement.Event>(
            new ColumnDefinition<PRIRORA.EventManagement.Event>[]
            {
                new ColumnDefinition<PRIRORA.EventManagement.Event>("idx", f => Singleton<PRIRORA.EventManagement.EventManager>.Instance.OpenToolbox(f.UniqueId)),
                new ColumnDefinition<PRIRORA.EventManagement.Event>("name", f => f.Name),
                new ColumnDefinition<PRIRORA.EventManagement.Event>("type", f => f.Type)
            },
            new ColumnDefinition<PRIRORA.EventManagement.Event>[]
            {
                new ColumnDefinition<PRIRORA.EventManagement.Event>("uid", f => f.UniqueId),
                new ColumnDefinition<PRIRORA.EventManagement.Event>("rid", f => f.RoutingId),
                new ColumnDefinition<PRIRORA.EventManagement.Event>("# Src", f => f.SourceManager.Count()),
                new ColumnDefinition<PRIRORA.EventManagement.Event>("# Dst", f => f.DestinationManager.Count()),
                new ColumnDefinition<PRIRORA.EventManagement.Event>("trig", f => f.TriggerType)
            }
        );

        private static readonly Argument VerboseArgument = new SwitchArgument('v', "verbose", "Print verbose information instead of summaries.");


        public PathOptionsDirectoryManager()
        {
        }


        /// <summary>
        /// Builds a new command on each call; this instance only supplies the handler.
        /// </summary>
        internal CmdBase CreateCommand()
            => new Cmd(CommandName, CommandDescription, ListEvents, VerboseArgument);


        private void ListEvents(UserArgumentValues arguments)
        {
            bool verbose = arguments.ArgumentIsPresent(VerboseArgument.Name);
            // The list is rebuilt on every run, so it reflects the event manager's current uids
            // rather than the levels from the last Refresh.
            List<PRIRORA.EventManagement.Event> events = Singleton<PRIRORA.EventManagement.EventManager>.Instance.BatchBuildContext.Select(f => Singleton<PRIRORA.EventManagement.EventManager>.Instance.FindEventByUniqueId(f)).ToList();

            Console.WriteLine(Table.Tabulate(events, verbose));
        }
    }
}
