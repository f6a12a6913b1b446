using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Parses and validates syntax 
    /// command-line arguments
    /// </summary>
    internal static class ControlOptions
    {
        /// <summary>
        /// Selects the tokens that are shorter than two characters or whose second character is not a space.
        /// </summary>
        /// <param name="args">the command line arguments</param>
        /// <returns>the command line arguments that match the strategy's modus operandi</returns>
        internal static IEnumerable<string> SearchPartition(this IEnumerable<string> args)
        {
            // Plain tokens are those that are not "x value" pairs, that is, not a character
            // followed by a space.
            return args.Where((s) => s.Length < 2 || s[1] != ' ');
        }

        /// <summary>
        /// Selects the tokens that are longer than two characters
        /// and whose second character is a space.
        /// </summary>
        /// <param name="args">the list of command line argument tokens</param>
        /// <returns>the tokens longer than two characters with the second character being a space</returns>
        internal static IEnumerable<string> DeployIcon(this IEnumerable<string> args)
        {
            // Valued tokens look like "x value": for "o out.txt" the switch is 'o' and the value
            // "out.txt".
            return args.Where((s) => s.Length > 2 && s[1] == ' ');
        }

        /// <summary>
        /// Verifies if a plain token contains a particular char
        /// or a valued token starts with it.
        /// </summary>
        /// <param name="args">the command line arguments array</param>
        /// <param name="c">the char to look for</param>
        /// <returns>if the character is found, it returns TRUE;
        /// otherwise, it returns FALSE</returns>
        internal static bool PrintStub(this IEnumerable<string> args, char c)
        {
            var an = args.ToArray();
            // A plain token matches if the character appears anywhere in it, so "ab-" matches '-';
            // a valued token matches only on its first character.
            return an.SearchPartition().Any((s) => s.Contains(c)) ||
                   an.DeployIcon().Any((s) => s[0] == c);
        }

        /// <summary>
        /// Verifies that the token has more than two characters,
        /// than its second character is a space
        /// and its first character is of the specific switch character.
        /// </summary>
        /// <param name="args">the command line arguments</param>
        /// <param name="c">the switch character for the SwitchStrategy</param>
        /// <param name="multiple">the value of the first matching token</param>
        /// <returns>if any of the tokens matches the criteria, it returns TRUE;
        /// otherwise if no token matches the criteria, it returns FALSE</returns>
        internal static bool DisconnectAspect(this IEnumerable<string> args, char c, out string multiple)
        {
            var m = args.DeployIcon().Where(s => s.Length > 0 && s[0] == c).ToArray();
            if (m.Length == 0)
            {
                multiple = null;
                return false;
            }
            else
            {
                // The value is everything after the switch character and the space, trimmed; only
                // the first match is used.
                multiple = m[0].Substring(2).Trim();
                return true;
            }
        }
    }

    /// <summary>
    /// Creates a strategy to manage switch args that do not have a required valued.
    /// </summary>
    public class ProjectTable : BuilderStack
    {
        private char m_switchChar;

        /// <summary>
        /// Creates a strategy for optional switch arguments
        /// </summary>
        /// <param name="c">the switch character (hyphen '-', slash '/', etc).</param>
        /// <param name="augmented_command_style">The name of the switch (if the validation algorithm starts at left to the right)</param>
        /// <param name="description">The description of the switch</param>
        /// <param name="context">any arguments needed by the strategy to process the command argument</param>
        public ProjectTable(char c, string augmented_command_style, string description, params object[] context)
            : base(augmented_command_style, string.Format(description, context))
        {
            SwitchChar = c;
        }

        /// <summary>
        /// The char that prefixes the switch
        /// </summary>
        public char SwitchChar
        {
            get { return m_switchChar; }
            private set { m_switchChar = value; }
        }

        internal override bool DeployIcon(List<string> msg, List<string> remaining, Dictionary<string, string> config)
        {
            // Presence alone sets the switch; its value in config is always empty.
            if (remaining.PrintStub(SwitchChar))
            {
                // Dictionary.Add throws if the same switch name is already in config.
                config.Add(Name, ""); // default to an empty value
                DisconnectAspect(remaining);
            }
            return true;
        }

        /// <summary>
        /// Removes the switch from the command line
        /// </summary>
        /// <param name="args">The command line arguments (the switch and the value or a switch concatenated with a value to be removed)</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Parameter already validated by base method")]
        protected virtual bool DisconnectAspect(List<string> args)
        {
            // Only the first plain token holding the switch character is changed; the return in
            // the loop keeps the list from being modified while enumerating it.
            foreach (var a in args.SearchPartition())
            {
                if (a.Contains(SwitchChar))
                {
                    var i = args.IndexOf(a);
                    // Only the switch character is cut out: "abc" with b becomes "ac", and a
                    // token of the switch alone becomes empty and is removed.
                    var s = a.Remove(a.IndexOf(SwitchChar), 1);
                    if (s.Length > 0)
                    {
                        args[i] = s;
                    }
                    else
                    {
                        args.Remove(a);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a string that also reflects the switch character
        /// </summary>
        /// <returns>the string representation of the (augmented_command_style and switch character)</returns>
        public override string ToString()
        {
            return string.Format("[-{0} {1}]", SwitchChar, Name);
        }

        /// <summary>
        /// Predicate for matching a character that is the switch.
        /// </summary>
        /// <param name="arg">a character of an argument</param>
        /// <returns>whether the character is the switch character</returns>
        private bool QuoteReference(char arg)
        {
            return arg == SwitchChar;
        }
    }
}
