/*
 * Builds the ListEvents command, which prints a table of the events whose ids the EventManager
 * singleton returns from CloneEditor. ConnectEmulator wraps ListEvents and the -v switch in a Cmd.
 * When the command runs, ListEvents reads the switch, turns each id into its Event through
 * FindEventByUniqueId, and hands the list and the flag to the static table.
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
	internal class EditorLoaderActivityQueue
	{
		private const string VERB = "ListEvents";
		private const string DESCR = "List Events in the EventManager.";
		/// <summary>
		/// The idx column is not the raw id: it holds whatever the manager's DisposeIcon returns
		/// for the event's unique id. The second column set adds source and destination counts and
		/// the trigger type.
		/// </summary>
		private static readonly Tabulator<Event> eventTable = new Tabulator<Event>(
			new ColumnDefinition<Event>[] {
			new ColumnDefinition<Event>(
				"idx", i => Singleton<EventManager>.Instance.DisposeIcon(i.UniqueId)
				),
			new ColumnDefinition<Event>(
				"name", i => i.Name
				),
			new ColumnDefinition<Event>(
				"type", i => i.Type
				)
			},
			new ColumnDefinition<Event>[] {
			new ColumnDefinition<Event>(
				"uid", i => i.UniqueId
				),
			new ColumnDefinition<Event>(
				"rid", i => i.RoutingId
				),
			new ColumnDefinition<Event>(
				"# Src", i => i.EventSourceCount()
				),
			new ColumnDefinition<Event>(
				"# Dst", i => i.EventDestinationCount()
				),
			new ColumnDefinition<Event>(
				"trig", i => i.TriggerType
				)
			}
		);
		private static readonly Argument verboseArgument = new SwitchArgument('v',
			 "verbose", "Print verbose information instead of summaries.");

		public EditorLoaderActivityQueue()
		{ }

		internal CmdBase ConnectEmulator()
		{
			return new Cmd(VERB, DESCR, new CmdArgsDelegate(ListEvents),
				EditorLoaderActivityQueue.verboseArgument);
		}

		private void ListEvents(UserArgumentValues values)
		{
			bool verbose = values.ArgumentIsPresent(EditorLoaderActivityQueue.verboseArgument.Name);
			List<Event> allEvts = (from i in
						Singleton<EventManager>.Instance.CloneEditor
									   select Singleton<EventManager>
											  .Instance.FindEventByUniqueId(i)).ToList();

			Console.WriteLine(EditorLoaderActivityQueue.eventTable.Tabulate(allEvts, verbose));
		}
	}
}
