/*
 * Processing block that pins a single path to one format. Whenever it is asked to apply the latest
 * format, it sets the Format given at construction on its SimpleFormattedPath and passes the
 * change origin through.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
	/// <summary>
	/// A processing block which:
	/// <list type="number">
	/// <item>Has no backing parameter storage</item>
	/// <item>Locks the format of a path.</item>
	/// </list>
	/// </summary>
	public class LockedFormatSimplePathFormatProcessingBlock : ProcessingBlock, IAppliesPathFormat
	{
		/// <summary>
		/// Regularity and regular come from the parent path; auto section and LED colour stay
		/// NotSet.
		/// </summary>
		public LockedFormatSimplePathFormatProcessingBlock(SimpleFormattedPath simpleFormattedPath, Format format) : base(simpleFormattedPath.Regularity, simpleFormattedPath.Regular, NetworkTypes.AutoSection.NotSet, LedColourType.NotSet)
		{
			parentPath = simpleFormattedPath;
			
			lockedFormat = format;
		}

		private SimpleFormattedPath ParentPath
		{
			get { return parentPath; }
		}

		private Format LockedFormat
		{
			get { return lockedFormat; }
		}

		/// <summary>
		/// No switch state is read here, so every call applies the same Format.
		/// </summary>
		void IAppliesPathFormat.ApplyLatestFormat(FormatChangeType formatChangeOrigin)
		{
			ParentPath.SetFormat(LockedFormat, formatChangeOrigin);
		}

		private readonly SimpleFormattedPath parentPath;
		private readonly Format lockedFormat;
	}
}
