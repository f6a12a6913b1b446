/*
 * Builds the "ListEvents" command, which prints every registered event as a table. The ids in
 * EventManager.RegisterBookmark are mapped to events through FindEventByUniqueId and collected
 * into a list. That list is tabulated with the summary columns (display index, name, type) or,
 * with the verbose switch, with uid, routing id, source and destination counts and trigger type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    class IconListEditorSerializer
    {
        private const String CommandName = "ListEvents";
        private const String CommandHelp = "List Events in the EventManager.";

        public IconListEditorSerializer()
        {
        }

        private static readonly Tabulator<Event> EventTable = new Tabulator<Event>(
            new ColumnDefinition<Event>[]
            {
                new ColumnDefinition<Event>("idx", t => EventManager.Instance.PublishTextFile(t.UniqueId)),
                new ColumnDefinition<Event>("name", t => t.Name),
                new ColumnDefinition<Event>("type", t => t.Type)
            },
            new ColumnDefinition<Event>[]
            {
                new ColumnDefinition<Event>("uid", t => t.UniqueId),
                new ColumnDefinition<Event>("rid", t => t.RoutingId),
                new ColumnDefinition<Event>("# Src", t => t.SourceManager.Count()),
                new ColumnDefinition<Event>("# Dst", t => t.DestinationManager.Count()),
                new ColumnDefinition<Event>("trig", t => t.TriggerType)
            });

        private static readonly Argument VerboseArgument = new SwitchArgument('v', "verbose", "Print verbose information instead of summaries.");

        internal CmdBase LoadMenu()
        {
            // The same static VerboseArgument instance is both declared on the command and used by
            // name in ListEvents.
            return new Cmd(CommandName, CommandHelp, ListEvents, VerboseArgument);
        }

        private void ListEvents(UserArgumentValues args)
        {
            bool verbose = args.ArgumentIsPresent(VerboseArgument.Name);
            // ToList builds the list of events once, so the tabulator works on one fixed set even
            // if it iterates more than once.
            var events = EventManager.Instance.RegisterBookmark.Select(t => EventManager.Instance.FindEventByUniqueId(t)).ToList();
            Console.WriteLine(EventTable.Tabulate(events, verbose));
        }
    }
}
