/*
 * Builds the ListEvents console command, which prints the event manager's events as a table.
 * Execute reads unique ids from the manager's ExtractIcon sequence and turns each into an event
 * with FindEventByUniqueId. It passes the resulting list to one shared static Tabulator, and the
 * verbose switch sets the flag given to Tabulate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	class TreeNodeProviderDriveConverter
	{
		#region Fields

		private const string CommandName = "ListEvents";
		private const string CommandDescription = "List Events in the EventManager.";

		/// <summary>
		/// There are two column groups: idx, name and type in the first, and uid, rid, source
		/// count, destination count and trigger in the second. The idx lambda calls AllocateImage
		/// with each row's unique id.
		/// </summary>
		private static readonly Tabulator<Event> tabulator = new Tabulator<Event>(
			new[]
			{
				new ColumnDefinition<Event>("idx", anEvent => Singleton<EventManager>.Instance.AllocateImage(anEvent.UniqueId)),
				new ColumnDefinition<Event>("name", anEvent => anEvent.Name),
				new ColumnDefinition<Event>("type", anEvent => anEvent.Type)
			},
			new[]
			{
				new ColumnDefinition<Event>("uid", anEvent => anEvent.UniqueId),
				new ColumnDefinition<Event>("rid", anEvent => anEvent.RoutingId),
				new ColumnDefinition<Event>("# Src", anEvent => anEvent.EventSourceCount()),
				new ColumnDefinition<Event>("# Dst", anEvent => anEvent.EventDestinationCount()),
				new ColumnDefinition<Event>("trig", anEvent => anEvent.TriggerType)
			});

		private static readonly Argument verboseArgument = new SwitchArgument('v', "verbose", "Print verbose information instead of summaries.");

		#endregion Fields

		#region Methods

		internal CmdBase SortVector()
		{
			return new Cmd(
				CommandName,
				CommandDescription,
				Execute,
				verboseArgument);
		}

		private void Execute(UserArgumentValues argumentValues)
		{
			// The check uses verboseArgument.Name, so the switch definition and this check cannot
			// drift apart.
			bool verbose = argumentValues.ArgumentIsPresent(verboseArgument.Name);
			List<Event> eventList = Singleton<EventManager>.Instance
				.ExtractIcon
				.Select(uniqueId => Singleton<EventManager>.Instance.FindEventByUniqueId(uniqueId))
				.ToList();
			Console.WriteLine(tabulator.Tabulate(eventList, verbose));
		}

		#endregion Methods
	}
}
