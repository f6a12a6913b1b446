/*
 * An assigner subclass whose static handler passes status message event arguments to
 * ServerDictionaryRegistryTree.DeployDeviceAndTestStream.
 */
using PRIRORA.NetworkTypes;

using NetworkTypes = PRIRORA.NetworkTypes;
using AssignerLib = PRIRORA.AssignerLib;
using PRIRORA.StatusBarLib;

namespace OverviewScreen
{
    public class PaneSerializerRegistryTree : AssignerLib.ConnectedAssigner
    {
        private static void OnStatusMessage(object sender, NetworkTypes.MsgEventArgs e)
        {
            ServerDictionaryRegistryTree.DeployDeviceAndTestStream(e);
        }
    }
}
