/*
 * Creates a console command that takes no arguments. When run, Execute gets an integer from the
 * event manager singleton's EnableQueue and prints it as the created event's number;
 * CheckComponent only builds the Cmd.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
	class MemoryFactoryDriveConverter
	{
		#region Fields

		private const string CommandName = "NEWevent";
		private const string CommandDescription = "Create New Event in the EventManager.";

		#endregion Fields

		#region Methods

		internal CmdBase CheckComponent()
		{
			return new Cmd(CommandName, CommandDescription, Execute);
		}

		private void Execute(UserArgumentValues argumentValues)
		{
			int temp = Singleton<EventManager>.Instance.EnableQueue();
			Console.WriteLine("Event {0} created.", temp);
		}

		#endregion Methods
	}
}
