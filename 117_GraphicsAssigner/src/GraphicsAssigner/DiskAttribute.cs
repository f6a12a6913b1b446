using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	/// <summary>
	/// Class for displaying the number of the currently highlighted block.
	/// </summary>
	public class DiskAttribute : AssignerFunction
	{
		/// <summary>
		/// Creates a new DiskAttribute
		/// </summary>
		/// <param name="name">Name of the function.</param>
		/// <param name="regular">Regular of the function.</param>
		/// <param name="regularity">Regularity of the function.</param>
		/// <param name="index">Display index of the function.</param>
		public DiskAttribute(string name, int regular, AssignerRegularity regularity, int index)
			: base(name, regularity, regular, index, DisplayAs.DisplayValue, new IntValueEventArgs(0), InputValidity.Digits, OutputValidity.Digits, DisplayUnits.None, LedColourType.Unknown, true)
		{
		}

		/// <summary>
		/// Just ignores the Input.
		/// </summary>
		/// <param name="e">Arguments of the Input.</param>
		protected override void Input(ValueEventArgs e)
		{
		}

		/// <summary>
		/// Tell the display the new currently selected block number.
		/// </summary>
		/// <param name="blockNumber">New currently selected block number.</param>
		public void OrderPartition(int blockNumber)
		{
			// The value is sent unchanged; this function keeps no copy of the block number.
			SendToDisplays(new IntValueEventArgs(blockNumber));
		}
	}
}
