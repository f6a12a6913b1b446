/*
 * Builds the ListEvents command, which maps every id in EventManager.Instance.FormatPath to its
 * event through FindEventByUniqueId and prints the results as a table. The -v/--verbose switch is
 * passed to the tabulator. DisconnectBitmap creates the command object, and ListEvents is its
 * handler, holding no state of its own.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using System;
using System.Linq;

namespace EventManagement
{
    class PartitionSettingsSymbolSite
    {
        private static readonly Tabulator<Event> EventTable =
            new Tabulator<Event>(new ColumnDefinition<Event>[] {
                new ColumnDefinition<Event>("idx", p => EventManager.Instance.DisconnectGroup(p.UniqueId)),
                new ColumnDefinition<Event>("name", p => p.Name),
                new ColumnDefinition<Event>("type", p => p.Type)},
                new ColumnDefinition<Event>[] {
                    new ColumnDefinition<Event>("uid", p => p.UniqueId),
                    new ColumnDefinition<Event>("rid", p => p.RoutingId),
                    new ColumnDefinition<Event>("# Src", p => p.EventSourceCount()),
                    new ColumnDefinition<Event>("# Dst", p => p.EventDestinationCount()),
                    new ColumnDefinition<Event>("trig", p => p.TriggerType)});
        private readonly static Argument VerboseArgument = new SwitchArgument('v', "verbose", "Print verbose information instead of summaries.");

        private const string CommandName = "ListEvents";
        private const string CommandHelp = "List Events in the EventManager.";

        internal CmdBase DisconnectBitmap()
        {
            return new Cmd(CommandName, CommandHelp, ListEvents, new Argument[] { VerboseArgument });
        }

        private void ListEvents(UserArgumentValues arguments)
        {
            bool verbose = arguments.ArgumentIsPresent(VerboseArgument.Name);

            // Select is lazy, so the lookups only run when ToList builds the list passed to
            // Tabulate.
            var events = EventManager.Instance.FormatPath.Select(i => EventManager.Instance.FindEventByUniqueId(i));
            Console.WriteLine(EventTable.Tabulate(events.ToList(), verbose));
        }
    }
}
