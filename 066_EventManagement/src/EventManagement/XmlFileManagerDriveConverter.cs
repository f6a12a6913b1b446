/*
 * Implements the select-event console command for the event whose id, rid, comes from the base
 * class. Command calls the event manager singleton's CleanPage with rid and then prints a
 * confirmation. The constructor passes no argument definitions, so the command takes no arguments.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
	class XmlFileManagerDriveConverter : EventCommandDriveConverter
	{
		#region Fields

		private const string CommandName = "SELecteevent";
		private const string CommandDescription = "Select Event in the EventManager.";

		#endregion Fields

		#region Constructors

		internal XmlFileManagerDriveConverter(CmdLevel cmdLevel, int uniqueId)
			: base(cmdLevel,
				uniqueId,
				CommandName,
				CommandDescription)
		{
		}

		#endregion Constructors

		#region Methods

		protected override void Command(UserArgumentValues argumentValues)
		{
			Singleton<EventManager>.Instance.CleanPage(rid);
			Console.WriteLine("Event {0} selected.",
				rid);
		}

		#endregion Methods
	}
}
