namespace OverviewScreen
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.StatusBarLib;

    /// <summary>
    /// This class is the bridge between the client and the plugin
    /// Every client2plugin command needs to be passed to one of them methods
    /// </summary>
    public class PluginAssigner : ConnectedAssigner
    {
        /// <summary>
        /// Handles the client sending a dialog using the StatusBarAssigner
        /// </summary>
        /// <param name="sender">Original Sender</param>
        /// <param name="e">The parameters for the dialog</param>
        private static void OnSendMessage(object sender, MsgEventArgs e)
        {
            // Forwards the client's message unchanged to the status bar.
            StatusBar.SendMessage(e);
        }
    }
}
