/*
 * Assigner returned by the overview app's CreateAssigner; its private handler passes status
 * message arguments unchanged to StatusBar.SendMessage.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace OverviewScreen
{
    public class TemplateTypeConditionSet : ConnectedAssigner
    {
        #region Private methods		
        private static void OnStatusMessage(object sender, MsgEventArgs args)
        {
            StatusBar.SendMessage(args);
        }
        #endregion
    }
}
