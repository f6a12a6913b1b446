/*
 * Operating levels 15, 18, 20, 22 and 24. Values returns a new copy on each call, and DefaultValue
 * starts at 24.
 */
using System.Linq;

namespace PRIRORA.MixedFormatStageBox
{
	public static class OperatingLevels
	{
		static readonly int[] s_levels = new int[] { 15, 18, 20, 22, 24 };

		public static int[] Values
		{
			get { return s_levels.ToArray (); }
		}

		public static int DefaultValue = 24;
	}
}
