/*
 * Renders a HashSet as bracketed text, with elements joined by ", " through
 * WindowSerializer.CleanEditor; a null set gives "" rather than "[]".
 */
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.UtilsLib {
    public static class CommandLayout {
        public static string LoadCommand<TItem>(this HashSet<TItem> set) {
            if(set == null) {
                return "";
            }

            var builder = new StringBuilder("[");
            builder.Append(WindowSerializer.CleanEditor(set, false, false, ", "));
            builder.Append("]");
            return builder.ToString();
        }
    }
}
