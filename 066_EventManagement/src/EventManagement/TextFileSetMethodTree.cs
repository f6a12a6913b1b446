/*
 * Builds the ListEvents command and prints every Event known to the EventManager singleton as a
 * table. ListEvents maps each id from ReduceMemory to its Event with FindEventByUniqueId, then
 * hands the list and the -v flag to a static Tabulator. The class holds no instance state;
 * SelectDockingPane only wraps ListEvents and the switch into a Cmd for a command level to
 * register.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EventManagement
{
    /// <summary>
    /// Method tree for listing the Events in the EventManager
    /// </summary>
    internal class TextFileSetMethodTree
    {
        private const string Name = "ListEvents";

        private const string Description = "List Events in the EventManager.";

        private static readonly Tabulator<Event> eventTable = new Tabulator<Event>
        (
            new ColumnDefinition<Event>[]
            {
                new ColumnDefinition<Event>("idx", (e) => Singleton<EventManager>.Instance.UpdateCondition(e.UniqueId)),
                new ColumnDefinition<Event>("name", (e) => e.Name),
                new ColumnDefinition<Event>("type", (e) => e.Type)
            },
            new ColumnDefinition<Event>[]
            {
                new ColumnDefinition<Event>("uid", (e) => e.UniqueId),
                new ColumnDefinition<Event>("rid", (e) => e.RoutingId),
                new ColumnDefinition<Event>("# Src", (e) => e.SourceManager.Count()),
                new ColumnDefinition<Event>("# Dst", (e) => e.DestinationManager.Count()),
                new ColumnDefinition<Event>("trig", (e) => e.TriggerType)
            }
        );

        private static readonly Argument verbose = new SwitchArgument('v', "verbose", "Print verbose information instead of summaries.");

        internal CmdBase SelectDockingPane()
        {
            Argument[] arguments = new Argument[]
            {
                verbose
            };

            return new Cmd(Name, Description, ListEvents, arguments);
        }

        private void ListEvents(UserArgumentValues arguments)
        {
            var verboseRequested = arguments.ArgumentIsPresent(verbose.Name);

            List<Event> events = Singleton<EventManager>.Instance.ReduceMemory.Select(uniqueId => Singleton<EventManager>.Instance.FindEventByUniqueId(uniqueId)).ToList();

            Console.WriteLine(eventTable.Tabulate(events, verboseRequested));
        }
    }
}
