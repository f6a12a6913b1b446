/*
 * Command that adds a source to the event identified by lockCache through
 * EventManager.CloneXmlFile and prints the UniqueId of the returned object; it takes no arguments.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using System;

namespace EventManagement
{
	class EmulatorTreeOutlineAttribute : ToolboxListOutlineAttribute
	{
		private const string CmdName = "NEWeventSource";
		private const string CmdDescription = "Create New Source for the Event.";

		internal EmulatorTreeOutlineAttribute(CmdLevel parentLevel, int index) : base(parentLevel, index, CmdName, CmdDescription)
		{
		}

		protected override void ResolveOutline(UserArgumentValues arguments)
		{
			// The result is used without a null check, so a null return throws at the next line.
			var new_Event_Source = Singleton<EventManager>.Instance.CloneXmlFile( this.lockCache );
			Console.WriteLine ( "Event Source {0} created.", new_Event_Source.UniqueId );
		}
	}
}
