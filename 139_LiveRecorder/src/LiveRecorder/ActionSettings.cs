/*
 * Adapts a host and a group provider to the ComponentSetPaneSite interface. The host is handed
 * through unchanged, and two of the provider's collections are exposed as sequences of their
 * ChangeCondition domains.
 */
namespace LiveRecorder
{
	using System.Collections.Generic;

	using RehearseMode;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.IODevice;
	using System.Linq;

	class ActionSettings : PluginOptions, ComponentSetPaneSite
	{
		#region FIELDS

		readonly SubHost idCollection;
		readonly GroupProvider sessionList;

		#endregion

		#region CONSTRUCTOR

		public ActionSettings(SubHost childHandler, GroupProvider sessionPosition)
		{
			this.idCollection = childHandler;
			this.sessionList = sessionPosition;
		}
		#endregion

		#region ComponentSetPaneSite members

		SubHost ComponentSetPaneSite.IncreaseToolbox
		{
			get { return this.idCollection; }
		}

		IEnumerable<Domain> ComponentSetPaneSite.ResolveView
		{
			get
			{
				// This is a deferred LINQ query, so the provider's IncreasePane collection is read
				// anew each time the result is enumerated, not when the property is read.
				return from idList in this.sessionList.IncreasePane select idList.ChangeCondition;
			}
		}

		IEnumerable<Domain> ComponentSetPaneSite.LoadPath
		{
			get
			{
				return from idList in this.sessionList.DisconnectBookmark select idList.ChangeCondition;
			}
		}
		#endregion
	}
}
