/*
 * A UDP discovery broadcaster whose server instance is a TabletBridgeAsyncServer named "TaCo
 * Server ". It allows connections in every connectivity mode except Internal, reading the mode
 * from platform settings on each call.
 */
using PRIRORA.LiveTabletBridge;
using PRIRORA.NetworkTypes;
using PRIRORA.TabletBridge;
using PRIRORA.RalneRen.Platform;

namespace PRIRORA.LiveTabletBridge
{
	class TaCoDiscoveryBroadcaster : UdpDiscoveryBroadcaster
	{
		#region Overrides of UdpDiscoveryBroadcaster

		protected override AsyncServerSocket CreateNewAsyncServerInstance()
		{
			return new TabletBridgeAsyncServer("TaCo Server ");
		}

	    public override bool AllowingConnections()
	    {
	        return RalneRen.Platform.SettingsViewer.ConnectivityModeSettingViewer.TheSettingsViewer.CurrentMode.GetValue() !=
	               ConnectivityMode.Internal;
	    }

	    #endregion
	}
}
