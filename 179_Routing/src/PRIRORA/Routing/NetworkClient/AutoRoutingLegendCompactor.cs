using System;
using System.Text.RegularExpressions;

namespace PRIRORA.Routing.NetworkClient
{
    /// <summary>
    /// Wraps a legend name so that ToString yields it with its first "Insert" shortened to "Ins",
    /// e.g. "Insert Insert A" becomes "Ins Insert A".
    /// </summary>
    public class AutoRoutingLegendCompactor
    {
        private string compactedName;
        
        public AutoRoutingLegendCompactor(string input)
        {
            Compact(input);
        }

        /// <summary>
        /// Takes an input name, shortens its first "Insert" to "Ins",
        /// and stores the result.
        /// </summary>        
        private void Compact(string name)
        {
            Regex insertRegex;

            insertRegex = new Regex("Insert");
            if (insertRegex.IsMatch(name))
            {
                // The count of 1 limits the replacement to the first match; the match is
                // case-sensitive, so "insert" is left as it is.
                this.compactedName = insertRegex.Replace(name, "Ins", 1);
            }
            else
            {
                this.compactedName = name;
            }
        }

        /// <summary>
        /// Returns the compacted legend text.
        /// </summary>
        public override string ToString()
        {
            return compactedName;
        }
    }
}
