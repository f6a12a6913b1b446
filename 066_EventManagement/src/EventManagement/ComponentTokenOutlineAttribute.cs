/*
 * Builds the NEWevent command with no arguments: ShowNetwork wraps CreateNewEvent in a Cmd, and
 * when run it prints the number returned by the EventManager singleton's ViewPlugin as the created
 * event.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using System;

namespace EventManagement
{
	class ComponentTokenOutlineAttribute
	{
		private const string CmdName = "NEWevent";
		private const string CmdDescription = "Create New Event in the EventManager.";

		public ComponentTokenOutlineAttribute()
		{
		}

		internal CmdBase ShowNetwork()
		{
			return new Cmd ( CmdName, CmdDescription, CreateNewEvent );
		}

		private void CreateNewEvent( UserArgumentValues arguments )
		{
			int numEvents = Singleton<EventManager>.Instance.ViewPlugin();
			Console.WriteLine ( "Event {0} created.", numEvents );
		}
	}
}
