using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Presets
{
	/// <summary>
	/// Used internally between the PresetProjectItem and PresetManager to identify a path/data section combination to store.
	/// </summary>
	public class StoreParameters
	{
		/// <summary>
		/// The section list is kept by reference and exposed read-only; the caller should not
		/// change it after handing it over.
		/// </summary>
		public StoreParameters(RegularAndRegularity path, List<AutoSection> sections)
		{
			Path = path;
			AutoSections = sections;
		}

		public RegularAndRegularity Path { get; }
		public IReadOnlyList<AutoSection> AutoSections { get; }

		public override string ToString()
		{
			// Sections are quoted in the output, e.g. a path followed by "sectionA, sectionB".
			return $"{Path} \"{AutoSections.AsString()}\"";
		}
	}
}
