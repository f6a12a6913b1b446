/*
 * Offers the operating levels 15, 18, 20, 22 and 24 as an integer set that defaults to 24.
 */
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.DanteStageBox.Annotations
{
    public sealed class OperatingLevelsAttribute : IntegerSetAttribute
    {
        public OperatingLevelsAttribute()
            : base(s_levels)
        {
        }

        static readonly int[] s_levels = { 15, 18, 20, 22, 24 };

        /// <summary>
        /// Returns a copy, so callers cannot alter the array handed to each instance's base
        /// constructor.
        /// </summary>
        public static int[] Levels { get { return (int[])s_levels.Clone(); } }

        public override int? DefaultInt
        {
            get
            {
                return 24;
            }
        }
    }
}
