/*
 * Gives user-facing labels for the three scene-editing FilterUpdateMode values; any other value
 * falls back to ToString, which gives its enum name, or its number when it is undefined.
 */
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
		        case FilterUpdateMode.EditSingle:
		            return "Single Scene";
                case FilterUpdateMode.EditGroup:
		            return "Group Scenes";
                case FilterUpdateMode.EditAll:
                    return "All Scenes";
		        default:
                    return mode.ToString();
		    }
		}
	}
}
