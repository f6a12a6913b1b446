/*
 * Command that renames the event identified by queryHeader. It reads the mandatory Name argument,
 * passes it with queryHeader to the EventManager singleton's ToggleTreeNode, then prints the
 * identifier and the new name.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	internal class MenuItemSettingsActivityQueue : NetworkOptionsActivityQueue
	{
		private const string VERB = "RENameevent";
		private const string DESCR = "Rename Event in the EventManager.";
		private const string TOKEN_ARG_NAME = "Name";
		private const string DESCR_ARG_NAME = "Name of new Event";

		internal MenuItemSettingsActivityQueue(CmdLevel mv, int eventId) :
			base(mv, eventId, VERB, DESCR, new Argument[]
				{ new MandatoryArgument(MenuItemSettingsActivityQueue.TOKEN_ARG_NAME, MenuItemSettingsActivityQueue.DESCR_ARG_NAME) })
		{ }

		protected override void DeleteStub(UserArgumentValues values)
		{
			string nameArgument;
			// The constructor registers Name as mandatory, so the value is read back under the
			// same TOKEN_ARG_NAME key.
			values.GetValueForArgument(MenuItemSettingsActivityQueue.TOKEN_ARG_NAME, out nameArgument);

			Singleton<PRIRORA.EventManagement.EventManager>.Instance.ToggleTreeNode(this.queryHeader, nameArgument);
			Console.WriteLine("Event {0} renamed to \"{1}\".", this.queryHeader, nameArgument);
		}
	}
}
