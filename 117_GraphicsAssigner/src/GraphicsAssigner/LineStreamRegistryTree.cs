/*
 * Supplies the base network info class with a list of regularities that depends on the product
 * family. It returns the live list when the live family is set, otherwise the broadcast list,
 * otherwise null. The live check comes first, so if both family flags are true the live list is
 * used.
 */
using PRIRORA.NetworkTypes;
using Options;

namespace GraphicsAssigner
{
	public class LineStreamRegistryTree : NetworkInfoRegistryTree
	{
		public LineStreamRegistryTree(bool initialise = true) : base(initialise)
		{
		}
		
		/// <summary>
		/// Each channel regularity appears both as it is and shifted by 8 in the enum.
		/// </summary>
		private static readonly AssignerRegularity[] LiveRegularities = {
			AssignerRegularity.PerPathChan,
			AssignerRegularity.PerPathChan + 8,
			AssignerRegularity.PerEncoderChan,
			AssignerRegularity.PerEncoderChan + 8,
			AssignerRegularity.PerDecoderChan,
			AssignerRegularity.PerDecoderChan + 8,
			AssignerRegularity.PerFastResChan,
			AssignerRegularity.PerFastResChan + 8,
			AssignerRegularity.PerHardwarePaths,
			AssignerRegularity.PerMatrixChan,
			AssignerRegularity.PerMatrixChanOsd,
			AssignerRegularity.PerMatrixPanelLink
		};

		private static readonly AssignerRegularity[] BroadcastRegularities = {
			AssignerRegularity.PerPathChan,
			AssignerRegularity.PerEncoderChan,
			AssignerRegularity.PerDecoderChan,
			AssignerRegularity.PerFastResChan,
			AssignerRegularity.PerHostChan,
			AssignerRegularity.PerEdidChan,
			AssignerRegularity.PerHardwarePaths
		};

		protected override AssignerRegularity[] QuotePackage()
		{
			return Options.Options.IsLiveFamily ? LiveRegularities : (Options.Options.IsBroadcastFamily ? BroadcastRegularities : null);
		}
	}
}
