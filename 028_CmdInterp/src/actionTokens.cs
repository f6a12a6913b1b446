/*
 * Interprets the switch part of a command line, already split on '-' into fragments: a fragment
 * whose second character is a space is a value switch (letter, space, value), and one shorter than
 * two characters or whose second character is not a space is a group of one-letter flags.
 * ActionToken records its Name with an empty value when its letter is present, and NodeProvider
 * records the value text. Each then removes what it matched from the shared switch list, so what
 * stays can be reported as ignored, and both always return true.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    internal static class SwitchListExtensions
    {
        internal static IEnumerable<string> FlagSwitches(this IEnumerable<string> switches)
        {
            return switches.Where(item => item.Length < 2 || !(item[1] == ' '));
        }

        internal static IEnumerable<string> ValueSwitches(this IEnumerable<string> switches)
        {
            return switches.Where(item => item.Length > 2 && item[1] == ' ');
        }

        internal static bool ContainsFlag(this IEnumerable<string> switches, char switchChar)
        {
            // Copied to an array because it is filtered twice; a value switch starting with the
            // letter also counts as present.
            var switchArray = switches.ToArray();
            return FlagSwitches(switchArray).Any(item => item.Any(c => c == switchChar)) ||
                   ValueSwitches(switchArray).Any(item => item[0] == switchChar);
        }

        internal static bool TryGetSwitchValue(this IEnumerable<string> switches, char switchChar, out string value)
        {
            // Only the first value switch for the letter is used, so "o  out.txt " yields
            // "out.txt".
            var matches = ValueSwitches(switches).Where(item => item[0] == switchChar).ToArray();

            if (matches.Length == 0)
            {
                value = null;
                return false;
            }
            value = matches[0].Substring(2).Trim();
            return true;
        }
    }

    public class ActionToken : PartitionDesigner
    {
        /// <summary>
        /// format and args go through string.Format before the base constructor, so a literal brace
        /// in format must be doubled.
        /// </summary>
        public ActionToken(char switchChar, string name, string format, params object[] args)
            : base(name, string.Format(format, args))
        {
            SwitchChar = switchChar;
        }

        // -------------------
        // Properties
        // -------------------

        private char switchCharacter;

        public char SwitchChar
        {
            get { return switchCharacter; }

            private set { switchCharacter = value; }
        }

        // ---------------------------------------
        // PartitionDesigner method override
        // ---------------------------------------

        internal override bool CopyAddin(
            List<string> tokens, List<string> switches, Dictionary<string, string> values)
        {
            // Dictionary.Add throws ArgumentException if the same Name is already stored.
            if (switches.ContainsFlag(SwitchChar))
            {
                values.Add(Name, "");

                DisposeAction(switches);
            }

            return true;
        }

        protected virtual bool DisposeAction(List<string> switches)
        {
            foreach (var flags in SwitchListExtensions.FlagSwitches(switches))
            {
                if (flags.Any(c => c == SwitchChar))
                {
                    // The method returns straight after changing the list, since continuing the
                    // foreach over a modified List would throw InvalidOperationException; only the
                    // first group holding the letter is changed, and an emptied group is dropped.
                    var index = switches.IndexOf(flags);
                    // Remove with a count of one drops only the letter, so
                    // "abc" with letter 'b' leaves "ac".
                    var remaining = flags.Remove(flags.IndexOf(SwitchChar), 1);
                    if (remaining.Length > 0)
                    {
                        switches[index] = remaining;
                    }
                    else
                    {
                        switches.Remove(flags);
                    }
                    return true;
                }
            }

            return false;
        }

        // ----------------------
        // Object method override
        // ----------------------
        public override string ToString()
        {
            // Letter v and name verbose give "[-v verbose]".
            return string.Format("[-{0} {1}]", SwitchChar, Name);
        }
    }

    // =============================================================================

    public class NodeProvider : ActionToken
    {
        public NodeProvider(char switchChar, string name, string format, params object[] args)
            : base(switchChar, name, format, args)
        {
        }

        // -------------------------------
        // ActionToken method overrides
        // -------------------------------

        internal override bool CopyAddin(
            List<string> tokens, List<string> switches, Dictionary<string, string> values)
        {
            string value;
            if (switches.TryGetSwitchValue(SwitchChar, out value))
            {
                values.Add(Name, value);
                DisposeAction(switches);
            }

            return true;
        }

        protected override bool DisposeAction(List<string> switches)
        {
            // Removes the same first match that TryGetSwitchValue read; later duplicates stay and
            // are reported as ignored. Returning inside the loop ends enumeration before the
            // changed list is read again.
            foreach (var item in SwitchListExtensions.ValueSwitches(switches).Where(item => item[0] == SwitchChar))
            {
                switches.Remove(item);
                return true;
            }

            return false;
        }
    }
}
