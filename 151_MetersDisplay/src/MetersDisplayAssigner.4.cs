/*
 * Assigner subclass returned by the app's CreateAssigner; its private handler passes message
 * arguments on to the status bar.
 */
using PRIRORA.NetworkTypes;
using System.Windows;
namespace MetersDisplay
{
    public class MetersDisplayAssigner : PRIRORA.AssignerLib.ConnectedAssigner
    {

		private static void StatusBar_Message(object sender, MsgEventArgs e)
		{
            PRIRORA.StatusBarLib.StatusBar.SendMessage(e);
        }
    }
}
