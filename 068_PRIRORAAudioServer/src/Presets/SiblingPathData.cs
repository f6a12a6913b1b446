using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Presets
{
	/// <summary>
	/// A class for communicating information about sibling formatted paths.
	/// </summary>
	/// <seealso cref="SiblingFormattedPathPresetUtils"/>
	public class SiblingPathData
	{
		/// <summary>
		/// The list is stored as given, not copied, so changes the caller makes to it afterwards
		/// show through Paths.
		/// </summary>
		public SiblingPathData(IReadOnlyList<RegularAndRegularity> paths, FormatId formatId,
			bool pathImplementsEntireFormat)
		{
			Paths = paths;
			PathFormatId = formatId;
			PathImplementsEntireFormat = pathImplementsEntireFormat;
		}

		public IReadOnlyList<RegularAndRegularity> Paths { get; }
		public FormatId PathFormatId { get; }
		public bool PathImplementsEntireFormat { get; }
	}
}
