/*
 * Lists the event destinations of the event whose unique id is in lockCache, leaving the null
 * check and table printing to NetworkHelperOutlineAttribute.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace EventManagement
{
	internal class MenuDesignerOutlineAttribute : NetworkHelperOutlineAttribute<EventDestination, EventDestinationType>
	{
		private const string CmdName = "ListDests";
		private const string CmdDescription = "List Event Destinations in the Event.";

		public MenuDesignerOutlineAttribute(CmdLevel parentLevel, int index) : base(CmdName, CmdDescription, parentLevel, index)
		{
		}

		/// <summary>
		/// Yields null when no event has that id, which the base class reports as an error rather
		/// than tabulating.
		/// </summary>
		protected override List<EventDestination> ModulesCopy => Singleton<EventManager>.Instance.FindEventByUniqueId(lockCache)?.GetEventDestinationsCopy ( );
	}
}
