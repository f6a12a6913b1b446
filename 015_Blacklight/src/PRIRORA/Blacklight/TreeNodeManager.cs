/*
 * Configures every connector's TDM connections with the argument-free overload and disconnects
 * none, so the sample rate never leaves a connector out.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
	internal class TreeNodeManager
	: ActivatorManager
	{
		public
		TreeNodeManager ()
		{
		}
	
		public
		override
	void
		AttachNetworkAndClearServer (
	IEnumerable<MadiConnector> connectors)
		{
			PriroraAssert. Assert(connectors != null);
			foreach (MadiConnector connector in connectors. ToArray())
			{
				connector. ConfigureConnectionsToTdmSlots();
			}
		}
	}
	
}
