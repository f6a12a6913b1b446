/*
 * Assigner whose static OrderDomain handler passes message event arguments unchanged to
 * StatusBar.SendMessage.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace OverviewScreen
{
	public class ResourceCollectionBuilderType : ConnectedAssigner
	{
		static void OrderDomain(object sender, MsgEventArgs e)
		{
			StatusBar.SendMessage(e);
		}
	}
}
