/*
 * Lists the sources of the event identified by rid through the generic listing base, which
 * receives the command name, description, level and id. Aggregate finds the event on the event
 * manager singleton and returns its source list.
 */
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
	class ReferenceDesignerDriveConverter : PluginHelperDriveConverter<EventSource, EventSourceType>
	{
		#region Fields

		private const string CommandName = "ListSources";
		private const string CommandDescription = "List Event Sources in the Event.";
		#endregion Fields

		#region Constructors

		public ReferenceDesignerDriveConverter(CmdLevel cmdLevel, int uniqueId)
			: base(CommandName, CommandDescription, cmdLevel, uniqueId)
		{
		}

		#endregion Constructors

		#region Properties

		protected override List<EventSource> Aggregate
		{
			get
			{
				EventManager singleton = Singleton<EventManager>.Instance;
				Event anEvent = singleton.FindEventByUniqueId(rid);
				// The null-conditional returns null instead of throwing when no event has the
				// unique id rid.
				return anEvent?.GetEventSourcesCopy();
			}
		}

		#endregion Properties
	}
}
