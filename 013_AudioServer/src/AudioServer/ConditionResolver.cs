/*
 * Store action for input order presets: the integer input names the preset, and CopyPreset on
 * parentAddressAndreasonCount copies the leg selector values into that preset's knobs.
 */
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class ConditionResolver : PathResolver
	{
		public ConditionResolver(string name, AssignerRegularity regularity, int blockNumber, int subIndex,
			BookmarkManager.ConfigTable owner, int presetCount)
			: base(name, regularity, blockNumber, subIndex, owner, presetCount)
		{
			AddLegends(Legends);
		}
		private static readonly string[] Legends = { "Str", "Preset Store", "Input Order Preset Store" }; 
		protected override void IntInput(IntValueEventArgs e)
		{
			int preset = e.IntValue;
			parentAddressAndreasonCount.CopyPreset(BookmarkManager.CopyDirection.PathToNode, preset);
		}
	}

}
