/*
 * Builds the "NEWevent" command. Its handler calls EventManager.SearchDisk and prints the returned
 * id as the new event.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.EventManagement
{
	class DeploymentOptionsEditorSerializer
	{
		const String CommandName = "NEWevent";
		const String CommandHelp = "Create New Event in the EventManager.";

		public DeploymentOptionsEditorSerializer() { }

		/// <summary>
		/// Each call returns a new Cmd, so callers decide where it is registered.
		/// </summary>
		internal CmdBase PublishSelection()
		{
			return new Cmd(CommandName, CommandHelp, CreateEvent);
		}

		private void CreateEvent(UserArgumentValues args)
		{
			int uid = EventManager.Instance.SearchDisk();
			Console.WriteLine("Event {0} created.", uid);
		}
	}
}
