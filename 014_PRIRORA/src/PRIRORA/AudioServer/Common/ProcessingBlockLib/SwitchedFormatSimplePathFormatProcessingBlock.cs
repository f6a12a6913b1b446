/*
 * Processing block that sets a single path to mono or stereo from its own Stereo switch. The
 * switch is given this block as its format applier. When the switch updates hardware,
 * ApplyLatestFormat reads the current switch value and passes the matching format and change
 * origin to the parent path.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.NetworkTypes;
using AudioServer.Common;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
	/// <summary>
	/// A processing block which:
	/// <list type="number">
	/// <item>Has a backing parameter storage</item>
	/// <item>Assigns the format of a path.</item>
	/// </list>
	/// </summary>
	public class SwitchedFormatSimplePathFormatProcessingBlock : ProcessingBlock, IAppliesPathFormat
	{
		public SwitchedFormatSimplePathFormatProcessingBlock(SimpleFormattedPath simpleFormattedPath, bool defaultToStereo) : base(simpleFormattedPath.Regularity, simpleFormattedPath.Regular, NetworkTypes.AutoSection.NotSet, LedColourType.NotSet)
		{
			parentPath = simpleFormattedPath;

			// The initial value comes from defaultToStereo; no Mono inverse control is added here.
			StoreFunction(stereoFunction = new StereoSwitchGenericFunction("Stereo", Regularity, Regular, 0,
				defaultToStereo ? BoolValueEventArgs.True : BoolValueEventArgs.False, this), null);
		}

		private SimpleFormattedPath ParentPath
		{
			get { return parentPath; }
		}

		void IAppliesPathFormat.ApplyLatestFormat(FormatChangeType formatChangeOrigin)
		{
			// The format is read from the switch at call time, so both a load and a set apply its
			// latest value.
			var format = stereoFunction.CurrentBoolValue.BoolValue
				? StandardFormats.StereoFormat
				: StandardFormats.MonoFormat;
			ParentPath.SetFormat(format, formatChangeOrigin);
		}

		private readonly SimpleFormattedPath parentPath;
		private readonly StereoSwitchGenericFunction stereoFunction;
	}
}
