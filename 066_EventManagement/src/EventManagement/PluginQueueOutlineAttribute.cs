/*
 * Builds the ListEvents command, which prints a table of the events in the EventManager singleton.
 * CopyBuilder wraps ListEvents in a Cmd with the verbose switch. ListEvents takes the ids from
 * NavigateStream, looks each up with FindEventByUniqueId, and passes the list to EventTabulator,
 * which uses the summary or the verbose column set.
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
	class PluginQueueOutlineAttribute
	{
		private const string CmdName = "ListEvents";
		private const string CmdDescription = "List Events in the EventManager.";

		//Switches and arguments
		private static readonly Argument VerboseSwitch = new SwitchArgument('v', "verbose", "Print verbose information instead of summaries.");

		/// <summary>
		/// The idx column is not stored on the event but computed at print time by HideTreeNode
		/// from its UniqueId; the second set shows ids, source and destination counts and trigger
		/// type.
		/// </summary>
		private static readonly Tabulator<Event> EventTabulator = new Tabulator<Event>
			( new[]
				{ new ColumnDefinition<Event>("idx", evt => Singleton<EventManager>.Instance.HideTreeNode ( evt.UniqueId ) )
				, new ColumnDefinition<Event>("name", evt => evt.Name )
				, new ColumnDefinition<Event>("type", evt => evt.Type )
				}
			, new[]
				{ new ColumnDefinition<Event>("uid", evt => evt.UniqueId )
				, new ColumnDefinition<Event>("rid", evt => evt.RoutingId )
				, new ColumnDefinition<Event>("# Src", evt => evt.EventSourceCount ( ) )
				, new ColumnDefinition<Event>("# Dst", evt => evt.EventDestinationCount ( ) )
				, new ColumnDefinition<Event>("trig", evt => evt.TriggerType )
				}
			);


		public PluginQueueOutlineAttribute()
		{
		}

		internal CmdBase CopyBuilder()
		{
			return new Cmd ( CmdName, CmdDescription, ListEvents, VerboseSwitch );
		}

		private void ListEvents(UserArgumentValues arguments)
		{
			var verbose = arguments.ArgumentIsPresent ( VerboseSwitch.Name );

			var event_Manager = Singleton<EventManager>.Instance;

			// Get snapshot of events by their unique ids
			var mySnapshot = event_Manager.NavigateStream.Select ( i => event_Manager.FindEventByUniqueId( i ) ).ToList ();

			Console.WriteLine ( EventTabulator.Tabulate ( mySnapshot, verbose ) );
		}
	}
}
