/*
 * Builds the argument-less NEWevent command; running it asks the EventManager singleton's
 * CloneAspect for a new event and prints the integer it returns as the event id.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	internal class MenuItemTokenActivityQueue
	{
		private const string VERB = "NEWevent";
		private const string DESCR = "Create New Event in the EventManager.";

		public MenuItemTokenActivityQueue()
		{ }

		internal CmdBase BuildAssistant()
		{
			return new Cmd(VERB, DESCR, new CmdArgsDelegate(CreateEvent));
		}

		private void CreateEvent(UserArgumentValues values)
		{
			int eventId = PRIRORA.UtilsLib.Singleton<PRIRORA.EventManagement.EventManager>.Instance.CloneAspect();

			Console.WriteLine("Event {0} created.", eventId);
		}
	}
}
