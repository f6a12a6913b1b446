/*
 * Supplies the assigner created during control surface init, with a helper that forwards progress
 * messages unchanged to the status bar.
 */
namespace ControlSurface
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.StatusBarLib;

    /// <summary>
    ///     Dummy assigner for the Control Surface.
    /// </summary>
    public class MenuItemStream : ConnectedAssigner
    {
        #region Misc

        private static void DisplayProgress(object sender, MsgEventArgs eventArgs)
        {
            StatusBar.SendMessage(eventArgs);
        }

        #endregion
    }
}
