/*
 * Implements the console command that renames the event identified by rid, which comes from the
 * base class. Command reads the mandatory Name argument and passes it with rid to the event
 * manager singleton's ReplaceCommand. It then prints the id and the new name.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	class ComponentStackDriveConverter : EventCommandDriveConverter
	{
		#region Fields

		private const string CommandName = "RENameevent";
		private const string CommandDescription = "Rename Event in the EventManager.";
		private const string NameArgument = "Name";
		private const string NameArgumentDescription = "Name of new Event";

		#endregion Fields

		#region Constructors

		/// <summary>
		/// The Name argument is declared here and read back in Command through the same
		/// NameArgument constant, so the two stay in step.
		/// </summary>
		internal ComponentStackDriveConverter(CmdLevel cmdLevel, int uniqueId)
			: base(cmdLevel,
				uniqueId,
				CommandName,
				CommandDescription,
				new MandatoryArgument(NameArgument, NameArgumentDescription))
		{
		}

		#endregion Constructors

		#region Methods

		protected override void Command(UserArgumentValues argumentValues)
		{
			argumentValues.GetValueForArgument(NameArgument, out string newName);
			Singleton<EventManager>.Instance.ReplaceCommand(rid, newName);
			Console.WriteLine("Event {0} renamed to \"{1}\".", rid, newName);
		}

		#endregion Methods
	}
}
