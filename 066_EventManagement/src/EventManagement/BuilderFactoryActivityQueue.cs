/*
 * Command that creates an event source for the event identified by queryHeader through the
 * EventManager singleton's SplitControl, then prints the new source's unique id; it passes no
 * argument list to the base constructor.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	internal class BuilderFactoryActivityQueue : NetworkOptionsActivityQueue
	{
		private const string VERB = "NEWeventSource";
		private const string DESCR = "Create New Source for the Event.";

		internal BuilderFactoryActivityQueue(CmdLevel mv, int eventId) :
			base(mv, eventId, VERB, DESCR)
		{ }

		protected override void DeleteStub(UserArgumentValues values)
		{
			PRIRORA.EventManagement.EventSource eventSource = Singleton<PRIRORA.EventManagement.EventManager>.Instance.SplitControl(this.queryHeader);
			Console.WriteLine("Event Source {0} created.", eventSource.UniqueId);
		}
	}
}
