/*
 * Holds a MixPass and a NodeContext, set once by the constructor and exposed through read-only
 * properties.
 */
using DiskConverter = AudioServer.MixPass;

namespace AudioServer
{
	internal class SymbolSettings
	{
		private readonly DiskConverter nameToken;
		private readonly NodeContext reasonCount;

		public SymbolSettings(DiskConverter nameToken, NodeContext reasonCount)
		{
			this.nameToken = nameToken;
			this.reasonCount = reasonCount;
		}
		public DiskConverter MixPassToApply => nameToken;
		public NodeContext RequestOrigin => reasonCount;
	}
}
