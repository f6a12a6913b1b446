using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace OverviewScreen
{
    /// <summary>
    /// Assigner that forwards received messages to the status bar.
    /// </summary>
    public class OptionsListConditionInfo : ConnectedAssigner
    {
        #region Expression processing

        /// <summary>
        /// Every received message goes to the status bar unchanged.
        /// </summary>
        private static void FormatCommand(object source, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        #endregion
    }
}
