using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Snapshots
{
	static class FilterHelpers
	{
		// Given a path and a flag indicating whether it should be added or removed, update (or not) a filter to be in conform to that add or remove,
		// And therefore indicate whether presets should notionally display an edit marker.
		// Provide an override for the string to be constaintned in the debug message - using to distinguish between required(the add parameter was true) and not required(the add parameter was false) in the debug output.
		public static bool UpdateFilterForPath(this ICanBeSetToConform filter, RegularAndRegularity pathRegularityRegular, string debugString, bool addPath)
		{
			bool markChanged = false;
			// A null filter means nothing to conform, so presets report no edit marker.
			if (filter != null)
			{
				// The filter adds the path when addPath is set, else removes it.
				markChanged = filter.SetFilterToConform(pathRegularityRegular, debugString, addPath);
			}
			return markChanged;
		}
	}
}
