/*
 * Recall action for input order presets: the integer input names the preset, and CopyPreset on
 * parentAddressAndreasonCount copies that preset's knob values back into the leg selectors.
 */
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class PathSite : PathResolver
	{
		public PathSite(string name, AssignerRegularity regularity, int blockNumber, int subIndex,
			BookmarkManager.ConfigTable owner, int presetCount)
			: base(name, regularity, blockNumber, subIndex, owner, presetCount)
		{
			AddLegends(Legends);
		}
		private static readonly string[] Legends = { "Rcl", "Preset Recall", "Input Order Preset Recall" }; 

		protected override void IntInput(IntValueEventArgs e)
		{
			int preset = e.IntValue;
			parentAddressAndreasonCount.CopyPreset(BookmarkManager.CopyDirection.NodeToPath, preset);
		}
	}
}
