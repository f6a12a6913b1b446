namespace ControlSurface
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.StatusBarLib;

    /// <summary>
    ///     This class implements the application specific behaviour of the Control Surface product.
    /// </summary>
    /// <seealso cref="PRIRORA.AssignerLib.ConnectedAssigner" />
    public class ConfigSite : ConnectedAssigner
    {
        /// <summary>
        /// Passes a message on to the status bar unchanged, so it keeps its original message type.
        /// </summary>
        private static void ForwardStatusMessage(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }
    }
}
