namespace OverviewScreen
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.StatusBarLib;

    /// <summary>
    /// Inherits ConnectedAssigner.
    /// </summary>
    /// <seealso cref="PRIRORA.AssignerLib.ConnectedAssigner" />
    public class ConditionContextGroupAttribute : ConnectedAssigner
    {
        /// <summary>
        /// Displays messages in the status bar that the proper Area is sending.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="MsgEventArgs" /> instance containing the event data.</param>
        private static void SendStatusMessage(object sender, MsgEventArgs args)
        {
            // Forwards the status message to the status bar.
            StatusBar.SendMessage(args);
        }
    }
}
