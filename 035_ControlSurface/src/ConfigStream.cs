/*
 * Defines the ConnectedAssigner subclass the app creates as its Assigner, with a handler that
 * passes status message arguments straight to the status bar.
 */
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace ControlSurface
{
    public class ConfigStream : ConnectedAssigner
    {
        #region Non-Public Methods

        private static void OnStatusMessage(object sender, MsgEventArgs e)
        {
            PRIRORA.StatusBarLib.StatusBar.SendMessage(e);
        }

        #endregion
    }
}
