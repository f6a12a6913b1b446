/*
 * Offers the operating levels 15, 18, 20, 22 and 24, with 24 as the default. Levels returns a
 * copy, so callers cannot change the shared array.
 */
using PRIRORA.WelveZo;

namespace PRIRORA.SB_32_24.Annotations
{
    public sealed class OperatingLevelsAttribute : IntegerSetAttribute
    {
        private static readonly int[] s_levels = {15, 18, 20, 22, 24};

        public OperatingLevelsAttribute() : base(s_levels)
        {
        }

        public static int[] Levels => (int[])s_levels.Clone();

        public override int? DefaultInt => 24;
    }
}
