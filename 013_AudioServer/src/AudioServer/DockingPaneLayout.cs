/*
 * Text-value assigner function that shows and edits one IP address string for the given redundancy
 * rank. The NetworkRank chosen at construction decides which of the two strings it handles: Active
 * handles the first and Other the second. Input forwards edited text to
 * AudioEngine.SetIpAddrStrings, and CloseStore shows the matching string of a pair. Any other
 * NetworkRank value is ignored by both methods.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioServer
{
	internal sealed class DockingPaneLayout : DisableableAssignerFunction
	{
		public DockingPaneLayout(
			string name,
			AssignerRegularity assignerRegularity,
			int instanceNum,
			int controlIndex,
			string label,
			RedundancyRank redundancyRank,
			NetworkRank rank)
			: base(
			name, 
			assignerRegularity, 
			instanceNum, 
			controlIndex, 
			DisplayAs.Value, 
			new TextValueEventArgs(label), 
			InputValidity.Immediate, 
			OutputValidity.Immediate,
			DisplayUnits.None, 
			LedColourType.Red)
		{
			this.redundancyRank = redundancyRank;
			this.rank = rank;
		}

		protected override void Input(ValueEventArgs e)
		{
			if (!(e is TextValueEventArgs textValue))
				return;

			switch (rank)
			{
				case NetworkRank.Active:
					// Only the string this instance handles is passed; the other argument is null.
					AudioEngine.Instance.SetIpAddrStrings(redundancyRank, textValue.TxtValue, null);
					break;

				case NetworkRank.Other:
					AudioEngine.Instance.SetIpAddrStrings(redundancyRank, null, textValue.TxtValue);
					break;
			}
		}

		/// <summary>
		/// Receives both strings and displays only the one matching this instance's rank.
		/// </summary>
		public void CloseStore(string primary, string secondary)
		{
			switch (rank)
			{
				case NetworkRank.Active:
					SendToDisplays(new TextValueEventArgs(primary));
					break;

				case NetworkRank.Other:
					SendToDisplays(new TextValueEventArgs(secondary));
					break;
			}
		}
		
		private readonly RedundancyRank redundancyRank;
		private readonly NetworkRank rank;
	}
}
