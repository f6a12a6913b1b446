/*
 * Command that selects the event identified by lockCache by passing that id to
 * EventManager.UncheckForm, then prints a confirmation; it takes no arguments.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using System;

namespace EventManagement
{
	class WindowDictionaryOutlineAttribute : ToolboxListOutlineAttribute
	{
		private const string CmdName = "SELecteevent";
		private const string CmdDescription = "Select Event in the EventManager.";

		internal WindowDictionaryOutlineAttribute(CmdLevel parentLevel, int index) : base(parentLevel, index, CmdName, CmdDescription)
		{
		}

		protected override void ResolveOutline(UserArgumentValues arguments)
		{
			Singleton<EventManager>.Instance.UncheckForm ( this.lockCache);
			// The message echoes lockCache, the id passed to UncheckForm.
			Console.WriteLine ( "Event {0} selected.", this.lockCache );
		}
	}
}
