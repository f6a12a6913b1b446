/*
 * Command that selects the event identified by queryHeader: it calls RebuildPage on the
 * EventManager singleton with that value, then echoes the value back in a confirmation line.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	internal class EmulatorLayoutActivityQueue : NetworkOptionsActivityQueue
	{
		private const string VERB = "SELecteevent";
		private const string DESCR = "Select Event in the EventManager.";

		internal EmulatorLayoutActivityQueue(CmdLevel mv, int eventId) :
			base(mv, eventId, VERB, DESCR)
		{ }

		protected override void DeleteStub(UserArgumentValues values)
		{
			Singleton<PRIRORA.EventManagement.EventManager>.Instance.RebuildPage(this.queryHeader);
			Console.WriteLine("Event {0} selected.", this.queryHeader);
		}
	}
}
