/*
 * Contract for exported parts that process a batch of primary MADI port drivers.
 */
namespace BulkIO.GenericControl
{
	using System.Collections.Generic;

	using PRIRORA.BulkIO;

	internal interface TextFileQueue
	{
		void SplitMemoryAndDisconnectNetwork(IEnumerable<MainDspCorePrimaryMadiPortDriver> portDrivers);
	}
}
