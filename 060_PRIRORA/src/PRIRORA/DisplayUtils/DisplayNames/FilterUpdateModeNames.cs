using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils.DisplayNames
{
	public static class FilterUpdateModeNames
	{
		public static string FullDisplayName(this FilterUpdateMode mode)
		{
		    switch (mode)
		    {
		        case FilterUpdateMode.SingleScene:
		            return "Single Scene";
                case FilterUpdateMode.GroupScenes:
		            return "Group Scenes";
                case FilterUpdateMode.AllScenes:
                    return "All Scenes";
		        default:
                    // Modes without a name here fall back to the enum identifier.
                    return mode.ToString();
		    }
		}
	}
}
