using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
	internal sealed partial class NodeManagerRegistryTree
	{
		/// <summary>
		/// Dictionary that defines mapping from console parameters to bulkIO parameters for gang controller parameters
		/// </summary>
		private static
			readonly
			Dictionary
				<PageAttributeRegistryTree,
					PageAttributeRegistryTree[]>
			urlList =
					new
						Dictionary
							<PageAttributeRegistryTree,
								PageAttributeRegistryTree[]>()
					{
						{
							// A single console mic gain fans out to both the net IO line gain and
							// mic gain.
							PageAttributeRegistryTree.AnalogueMicGain,
							new[]
							{
								PageAttributeRegistryTree.NetIoLineGain,
								PageAttributeRegistryTree.NetIoMicGain
							}
						}
					};

		/// <summary>
		/// A ValueEventArgsToIndex function that takes two indexes on or off and returns which index is active - ment to be used on source selection from an active network
		/// </summary>
		private static FunctionForwardingAssignerFunction
			<LedValueEventArgs>
			.
			ValueEventArgsToIndex
			cancelInitialized;

		/// <summary>
		/// Maps an LED to an index: LedOn gives 1 and any other status gives 0.
		/// </summary>
		private static int JoinAspect(LedValueEventArgs ledArgs)
		{
			return ledArgs.LedStatus == LedStatus.LedOn ? 1 : 0;
		}
	}
}
