using System;
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
	class LineSiteDriveConverter : EventCommandDriveConverter
	{
		#region Fields

		private const string CommandName = "NEWeventSource";
		private const string CommandDescription = "Create New Source for the Event.";

		#endregion Fields

		#region Constructors

		/// <summary>
		/// uniqueId and cmdLevel go straight to the base, which supplies rid.
		/// </summary>
		internal LineSiteDriveConverter(CmdLevel cmdLevel, int uniqueId)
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
			// Creates the source under the event identified by rid; a null return would
			// throw on the next line.
			EventSource eventSource = Singleton<EventManager>.Instance.UpdateTextFile(rid);
			Console.WriteLine("Event Source {0} created.", eventSource.UniqueId);
		}

		#endregion Methods
	}
}
