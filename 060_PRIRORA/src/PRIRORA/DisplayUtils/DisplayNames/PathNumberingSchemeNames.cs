using PRIRORA.NetworkTypes.Enums;

namespace PRIRORA.DisplayUtils.DisplayNames
{
	public static class PathNumberingSchemeNames
	{
		public static string FullDisplayName(this PathNumberingScheme scheme)
		{
		    switch (scheme)
		    {
		        case PathNumberingScheme.Default:
		            return "Default";
                case PathNumberingScheme.AutoRenumber:
		            return "Auto-Renumber";
		        default:
		            // Every other scheme shows "Unknown".
		            return "Unknown";

		    }
		}
	}
}
