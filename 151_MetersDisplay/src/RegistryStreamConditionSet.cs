/*
 * Assigner used by the meters display; it adds only a private static helper that forwards message
 * event arguments to `StatusBar.SendMessage`.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace MetersDisplay
{
    public class RegistryStreamConditionSet : ConnectedAssigner
    {
        #region Status Bar Error Messages
        private static void SendStatusBarMessage(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }
        #endregion
    }
}
