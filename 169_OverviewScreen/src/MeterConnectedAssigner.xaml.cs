/*
 * Declares TreeNodeStream, a ConnectedAssigner whose private static handler passes each status
 * message's event data to NetworkConverterPaneSite.AttachAssistant.
 */
namespace OverviewScreen
{
    using System.Windows;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.StatusBarLib;

    public class TreeNodeStream : ConnectedAssigner
    {
        private static void OnStatusMessage(object sender, MsgEventArgs e)
        {
            NetworkConverterPaneSite.AttachAssistant(e);
        }
    }
}
