using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    static class Extensions
    {
        internal static IEnumerable<string> WithoutValue(this IEnumerable<string> switches)
        {
            // A switch counts as value-less unless its second character is a space, so "a", "abc"
            // and "" all land here.
            return switches.Where(s => s.Length < 2 || s[1] != ' ');
        }

        internal static IEnumerable<string> WithValue(this IEnumerable<string> switches)
        {
            // Value switches have the form "f value": a letter, a space, then at least one more
            // character.
            return switches.Where(s => s.Length > 2 && s[1] == ' ');
        }

        /// <summary>
        /// Returns whether a switch (either w/o value or with value) has been passed.
        /// </summary>
        internal static bool SwitchIsPresent(this IEnumerable<string> switches, char switchFlag)
        {
            PriroraAssert.Assert(switches != null, "Extensions.SwitchIsPresent: switches must not be null!");

            var switchesArray = switches.ToArray();
            // Value-less entries may bundle several letters, so any character matching counts;
            // "xv" reports both x and v.
            return switchesArray.WithoutValue().Any(s => s.Any(c => c == switchFlag))
                || switchesArray.WithValue().Any(s => s[0] == switchFlag);
        }

        /// <summary>
        /// Returns whether the value for a switch was present.
        /// Returns present = false, value = null, if the switch itself was not present or is a value-less switch.
        /// </summary>
        internal static bool GetSwitchValue(this IEnumerable<string> switches, char switchFlag, out string value)
        {
            PriroraAssert.Assert(switches != null, "Extensions.GetSwitchValue: switches must not be null!");

            var switchValuePresent = switches.WithValue().Where(s => s[0] == switchFlag).ToArray();

            if (switchValuePresent.Length == 0)
            {
                value = null;
                return false;
            }

            // Only the first match is used when a switch repeats; "o  out.txt " yields "out.txt".
            value = switchValuePresent[0].Substring(2).Trim();
            return true;
        }
    }
}
