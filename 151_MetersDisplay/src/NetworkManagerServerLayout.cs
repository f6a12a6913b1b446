using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

using PRIRORA.Severity;

namespace MetersDisplay
{
    /// <summary>
    /// This control handles messages from the server.
    /// On receiving data it passes it to the appropriate handler.
    /// </summary>
    public class NetworkManagerServerLayout : ConnectedAssigner
    {
        #region Event Handlers
        /// <summary>
        /// On receiving data it passes it to the appropriate handler.
        /// </summary>
        /// <param name="msg"></param>
        private static void OnMessageReceived(object sender, MsgEventArgs msg)
        {
            // Hands every message to one handler without checking its contents, whatever the
            // sender.
            StatusBar.ToolboxScopeServerLayout.QuoteReference(msg);
        }
        #endregion
    }
}
