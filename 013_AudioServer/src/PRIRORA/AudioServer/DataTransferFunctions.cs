/*
 * Builds a dialog request from a dialog type, title and message, shown to the local network group
 * with components taken from the setup menu.
 */
using PRIRORA.ModalDialogLib;

namespace PRIRORA.AudioServer
{
	public static class DataTransferFunctions
	{
		internal static RequestData OrderResource(DialogType dialogType, string title, string message)
		{
			return new RequestData(dialogType, title, message, NetworkDisplayScope.LocalNetworkGroup, RequestData.SetupMenuAppComponents());
		}
	}
}
