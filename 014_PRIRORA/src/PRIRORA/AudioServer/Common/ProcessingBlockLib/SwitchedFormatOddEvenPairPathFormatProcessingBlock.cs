/*
 * Odd/even pair format block whose format follows a Stereo switch, with an inverted Mono control
 * on the same assigner. The switch is built with this block as its format applier, so its hardware
 * updates call back into the base ApplyLatestFormat. That method then asks the shared pair manager
 * for the format from GetRequiredFormat.
 */
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;
using AudioServer.Common;
using PRIRORA.AudioServer.Common.SiblingFormattedPath;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
	/// <summary>
	/// A processing block which:
	/// <list type="number">
	/// <item>Has no backing parameter storage</item>
	/// <item>Assigns the format of an odd/even pair of paths.</item>
	/// </list>
	/// </summary>
	public class SwitchedFormatOddEvenPairPathFormatProcessingBlock:
		OddEvenPairPathFormatProcessingBlock
	{
		private readonly StereoSwitchGenericFunction stereoFunction;

		public SwitchedFormatOddEvenPairPathFormatProcessingBlock(AssignerRegularity regularity, int regular, bool defaultToStereo) : base(regularity, regular)
		{
			StoreFunction(stereoFunction = new StereoSwitchGenericFunction("Stereo", regularity, regular, 0, defaultToStereo?BoolValueEventArgs.True:BoolValueEventArgs.False, this), null);
			// Mono is wired through the stereo assigner's Id, so it shows the inverse of Stereo.
			StoreAdaptorAssignerFunction(new InvertSwitch(stereoFunction.GenericAssignerFunction.Id, "Mono", DisplayUtils.StandardLegends.MonoLegends).InvertedAssignerFunction);
		}

		public override Format GetRequiredFormat()
		{
			// True gives the stereo format, false gives mono.
			return stereoFunction.CurrentBoolValue.BoolValue ? StandardFormats.StereoFormat : StandardFormats.MonoFormat;
		}
	}
}
