/*
 * For every card in HostedIOCards, hands the same first enumerator to
 * PublishActivatorAndTestStream and then the same second one to InsertActivatorAndTestStream. The
 * constructor keeps no state.
 */
using PRIRORA.IODevice;
using System.Collections.Generic;

namespace PRIRORA.IOCard
{
    public sealed class DriveTokenRegistryTree
    {
        public DriveTokenRegistryTree(
          ConnectionStackRegistryTree urlList,
          IEnumerator<PaneContextRegistryTree> cancelInitialized,
          IEnumerator<PaneContextRegistryTree> parentVersion
        )
        {
            foreach (var host in urlList.HostedIOCards)
            {
                host.PublishActivatorAndTestStream(cancelInitialized);
                host.InsertActivatorAndTestStream(parentVersion);
            }
        }
    }
}
