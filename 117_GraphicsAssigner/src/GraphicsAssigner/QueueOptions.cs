/*
 * Supplies the base NetworkTree with a fixed list of regularities chosen by the family flags in
 * Options. The live list is checked first, then the broadcast list, and null is returned when
 * neither flag is set.
 */
using Options;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	public class QueueOptions : NetworkTree
	{
		public QueueOptions(bool option = true) : base(option) { }

		/// <summary>
		/// The static arrays are returned as they are, so every caller gets the same array
		/// instance.
		/// </summary>
		private static readonly AssignerRegularity[] liveRegularities = new AssignerRegularity[]
		{
			AssignerRegularity.DSkWindow,
			AssignerRegularity.DSkLayoutGroup,
			AssignerRegularity.DSkWindowGroup,
			AssignerRegularity.DSkLayout,
			AssignerRegularity.DSkCheIcon,
			AssignerRegularity.DSkQueue,
			AssignerRegularity.DSkCheDefinition,
			AssignerRegularity.DSkObj,
			AssignerRegularity.UrlLayouts,
			AssignerRegularity.PerMatrixIndex,
			AssignerRegularity.ScreenRelations,
			AssignerRegularity.TextAlign
		};

		private static readonly AssignerRegularity[] broadcastRegularities = new AssignerRegularity[]
		{
			AssignerRegularity.DSkWindow,
			AssignerRegularity.DSkWindowGroup,
			AssignerRegularity.DSkCheIcon,
			AssignerRegularity.DSkCheDefinition,
			AssignerRegularity.SymbolRelations,
			AssignerRegularity.CheList,
			AssignerRegularity.UrlLayouts
		};

		protected override AssignerRegularity[] ClearFile()
		{
			if (Options.Options.IsLiveFamily) return liveRegularities;
			if (Options.Options.IsBroadcastFamily) return broadcastRegularities;
			return null;
		}
	}
}
