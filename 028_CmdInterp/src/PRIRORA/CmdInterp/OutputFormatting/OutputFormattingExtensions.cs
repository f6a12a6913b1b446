/*
 * Turns booleans into short table cell text: X or blank for check marks, and Y or N for yes/no,
 * with ? for a null nullable value.
 */
namespace PRIRORA.CmdInterp.OutputFormatting {
    public static class OutputFormattingExtensions {
        public static string ToCheckMarkString(this bool b) {
            return b
                ? "X"
                : string.Empty;
        }

        public static string ToYNString(this bool b) {
            return b
                ? "Y"
                : "N";
        }

        public static string ToYNString(this bool? b) {
            if(b != null)
                return b.Value
                    ? "Y"
                    : "N";
            return "?";
        }
    }
}
