/*
 * Console command that renames the current event: it declares one mandatory Name argument, reads
 * it in ResolveOutline, passes the event id held in lockCache and the new name to the EventManager
 * singleton's AllocateSymbol, then prints both.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using System;

namespace EventManagement
{
	class CommandDesignerOutlineAttribute : ToolboxListOutlineAttribute
	{
		private const string CmdName = "RENameevent";
		private const string CmdDescription = "Rename Event in the EventManager.";

		//Arguments
		private const string NameArgument = "Name";
		private const string NameArgumentDescription = "Name of new Event";

		/// <summary>
		/// The MandatoryArgument is handed to the base constructor so the command declares Name as
		/// required.
		/// </summary>
		internal CommandDesignerOutlineAttribute( CmdLevel parentLevel, int index ) : base(parentLevel, index, CmdName, CmdDescription,
			new MandatoryArgument( NameArgument, NameArgumentDescription ))
		{
		}

		protected override void ResolveOutline (UserArgumentValues arguments )
		{
			arguments.GetValueForArgument ( NameArgument, out string newName );
			Singleton<EventManager>.Instance.AllocateSymbol ( this.lockCache, newName);
			Console.WriteLine ( "Event {0} renamed to \"{1}\".", this.lockCache, newName );
		}
	}
}
