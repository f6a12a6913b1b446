using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace OverviewScreen
{
    /// <summary>
    /// Assigner that passes received messages on to the status bar.
    /// </summary>
    public class ToolbarLoaderServerLayout : ConnectedAssigner
    {
        /// <summary>
        /// Passes a received message on to the status bar.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="eventArgs">Event arguments of the message.</param>
        private static void OnMessageReceived(object sender, MsgEventArgs eventArgs)
        {
            // Called with only the event arguments; the sender is not passed on to the status bar.
            ToolboxScopeServerLayout.QuoteReference(eventArgs);
        }
    }
}
