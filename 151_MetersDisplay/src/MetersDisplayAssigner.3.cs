using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace MetersDisplay
{
    /// <summary>
    /// The network connected assigner used by the meters display.
    /// </summary>
    public class MetersDisplayAssigner : ConnectedAssigner
    {
        /// <summary>
        /// Relays status messages to the status bar.
        /// </summary>
        private static void OnStatusMessage(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }
    }
}
