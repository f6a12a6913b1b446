using PRIRORA.AssignerLib;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;

namespace MetersDisplay
{
    #region DirectorySerializerConditionInfo

    /// <summary>
    /// The Live Meters Display Assigner.
    /// </summary>
    public class DirectorySerializerConditionInfo : ConnectedAssigner
    {
        #region private methods

        #region status bar messages

        /// <summary>
        /// Send a status bar message.
        /// </summary>
        private static void SendStatusBarMessage(object sender, MsgEventArgs e)
        {
            // Forwards the message unchanged to the status bar; the method is static, so it needs
            // no assigner instance.
            StatusBar.SendMessage(e);
        }
        #endregion status bar messages

        #endregion private methods
    }
    #endregion DirectorySerializerConditionInfo

}
