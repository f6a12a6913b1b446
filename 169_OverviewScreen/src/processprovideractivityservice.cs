/*
 * Connected assigner whose private SendStatusMessage passes message event arguments straight to
 * the status bar.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ModalDialogLib;
using PRIRORA.StatusBarLib;

namespace OverviewScreen
{
	public class ProcessProviderActivityService : ConnectedAssigner
	{
		private static void SendStatusMessage(object channelGroup, MsgEventArgs ee)
		{
			StatusBar.SendMessage(ee);
		}
	}
}
