/*
 * Pairs a path with auto sections, both set once at construction, and renders them as the path
 * followed by the quoted sections string.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Presets
{
	public class StoreRecallParameters
	{
		public StoreRecallParameters(RegularAndRegularity path, List<AutoSection> sections)
		{
			Path = path;
			// The caller's list is kept as is, not copied, so later changes to it show through
			// AutoSections.
			AutoSections = sections;
		}

		public RegularAndRegularity Path { get; }
		public IReadOnlyList<AutoSection> AutoSections { get; }

		public override string ToString()
		{
			return $"{Path} \"{AutoSections.AsString()}\"";
		}
	}
}
