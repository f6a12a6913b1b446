/*
 * Maps the two PathNumberingScheme values to the labels "Default" and "Auto-Renumber", and every
 * other value to "Unknown".
 */
using PRIRORA.NetworkTypes.Enums;

namespace PRIRORA.DisplayUtils.DisplayNames
{
	public static class PathNumberingSchemeNames
	{
		public static string FullDisplayName(this PathNumberingScheme scheme)
		{
		    switch (scheme)
		    {
		        case PathNumberingScheme.CountFormattedPaths:
		            return "Default";
                case PathNumberingScheme.CountPathLegs:
		            return "Auto-Renumber";
		        default:
		            return "Unknown";

		    }
		}
	}
}
