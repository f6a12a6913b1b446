/*
 * Integer set of levels 15, 18, 20, 22 and 24, defaulting to 24. Levels hands out a copy, so the
 * shared array stays unchanged.
 */
using System.Linq;
using PRIRORA.WelveZo;


namespace PRIRORA.MixedFormatStageBox.Annotations
{
	public sealed class OperatingLevelsAttribute : IntegerSetAttribute
	{
		public OperatingLevelsAttribute () : base (s_levels) { }
		static readonly int[] s_levels = new int[] { 15, 18, 20, 22, 24 };
		public static int[] Levels => s_levels.ToArray ();
		public override int? DefaultInt => 24;
	}
}
