/*
 * Base for commands that print a table of one event's modules. A subclass supplies the list
 * through ClosePartition, and DeleteStub prints either that list as a table or an error line.
 * Every instance registers the shared -v switch with the base command, and DeleteStub reads the
 * same switch back by its name when the command runs.
 */
using System;
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.EventManagement;

namespace EventManagement
{
	internal abstract class ActionListActivityQueue<T, X> :
		NetworkOptionsActivityQueue
		where T : EventModule<X>
	{
		protected ActionListActivityQueue(
			string verbose, string descr, CmdLevel mv, int eventId) :
				base(mv, eventId, verbose, descr, new Argument[]
					{ ActionListActivityQueue<T, X>.verboseArgument })
		{ }

		/// <summary>
		/// Null when the modules cannot be retrieved; DeleteStub then prints an error instead of a
		/// table.
		/// </summary>
		protected abstract List<T> ClosePartition { get; }

		/// <summary>
		/// Shared by every closed generic type of this class; Tabulate receives the verbose flag
		/// along with the list.
		/// </summary>
		private static readonly Tabulator<T> moduleTable = new Tabulator<T>(
			new ColumnDefinition<T>[] {
			new ColumnDefinition<T>(
				"idx", i => i.UniqueId
				),
			new ColumnDefinition<T>(
				"type", j => j.Type
				)
			},
			new ColumnDefinition<T>[] {
			new ColumnDefinition<T>(
				"uid", i => i.UniqueId
				),
			new ColumnDefinition<T>(
				"rid", j => j.RoutingId
				)
			}
		);
		private static readonly Argument verboseArgument = new SwitchArgument('v',
			"verbose", "Print verbose information instead of summaries.");

		protected override void DeleteStub(UserArgumentValues values)
		{
			List<T> partition = this.ClosePartition;

			if (partition == null)
				Console.WriteLine("Error retrieving modules for UID {0}, try a refresh of the EventManager diagnostics", queryHeader);
			else
			{
				bool verbose = values.ArgumentIsPresent(ActionListActivityQueue<T, X>.verboseArgument.Name);

				Console.WriteLine(ActionListActivityQueue<T, X>.moduleTable.Tabulate(partition, verbose));
			}
		}
	}
}
