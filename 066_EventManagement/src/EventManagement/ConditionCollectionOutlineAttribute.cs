/*
 * Lists the event sources of the event whose unique id is in lockCache, leaving the null check and
 * table printing to NetworkHelperOutlineAttribute.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace EventManagement
{
	internal class ConditionCollectionOutlineAttribute : NetworkHelperOutlineAttribute<EventSource, EventSourceType>
	{
		private const string CmdName = "ListSources";
		private const string CmdDescription = "List Event Sources in the Event.";

		public ConditionCollectionOutlineAttribute(CmdLevel parentLevel, int index) : base(CmdName, CmdDescription, parentLevel, index)
		{
		}

		/// <summary>
		/// The null-conditional yields null when no event has that id, and the base class then
		/// prints an error instead of a table.
		/// </summary>
		protected override List<EventSource> ModulesCopy 
			=> Singleton<EventManager>.Instance.FindEventByUniqueId(lockCache)?.GetEventSourcesCopy();
	}
}
