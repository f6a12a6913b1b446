/*
 * Holds the allowed operating levels. Values returns a new copy on each call, so callers can't
 * alter s_levels.
 */
namespace PRIRORA.SB_16_12 {
    public static class OperatingLevels {
        public static int DefaultValue = 24;
        private static readonly int[] s_levels = { 15, 18, 20, 22, 24 };

        public static int[] Values { get { return (int[])s_levels.Clone(); } }
    }
}
