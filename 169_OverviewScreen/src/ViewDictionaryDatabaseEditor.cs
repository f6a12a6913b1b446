/*
 * Connected assigner created for this app; its private static handler passes a message's event
 * arguments to the status bar.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;

namespace OverviewScreen
{
    public class ViewDictionaryDatabaseEditor : ConnectedAssigner
    {
        private static void SendStatusMessage(object state, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }
    }
}
