/*
 * Reads the command-line text once, at construction, from the ProjectTree singleton and splits it
 * into plain tokens and a trailing run of dash switches. Both lists go to each PartitionDesigner
 * definition in order through CopyAddin. The definitions store named values in a shared dictionary
 * and remove what they consumed; leftovers are printed to the console, and Valid is set only when
 * every definition returns true. The typed getters then read those values, throwing
 * ApplicationException when parsing stopped early or the text does not convert.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.CmdInterp
{
    public delegate void AssistantQueue(PathManager args);

    public class PathManager
    {
        /// <summary>
        /// Each definition receives the same token and switch lists after the previous one has run,
        /// so what one removes the next does not see.
        /// </summary>
        private readonly PartitionDesigner[] definitions;

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public PathManager(params PartitionDesigner[] definitions)
        {
            this.definitions = definitions;
            // Parsing runs inside the constructor, so Valid and the values are settled as soon as
            // construction returns.
            ParseCommandLine();
        }

        public bool Valid { get; private set; }

        public int DisposeAction
        {
            get { return values.Count; }
        }

        /// <summary>
        /// Does not check Valid, unlike the getters that go through QuoteCondition.
        /// </summary>
        public bool CheckFile(string name)
        {
            return values.ContainsKey(name);
        }

        public bool QuoteCondition(string name, out string value)
        {
            if (!Valid)
            {
                throw new ApplicationException("User argument values are invalid");
            }

            return values.TryGetValue(name, out value);
        }

        public bool IncreaseLine<T>(string name, out T value)
        {
            string text;
            if (QuoteCondition(name, out text))
            {
                try
                {
                    // Case-insensitive; as Enum.Parse allows, a number or comma-separated names
                    // also parse. A T that is not an enum, or the empty value stored for a flag,
                    // raises ArgumentException, which is rewrapped below.
                    value = (T) Enum.Parse(typeof (T), text, true);
                }
                catch (ArgumentException argumentException)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid {1}", name,
                        typeof (T)), argumentException);
                }
                catch (OverflowException overflowException)
                {
                    throw new ApplicationException(
                        string.Format("Value recovered for '{0}' is out of range", name), overflowException);
                }
            }
            else
            {
                value = default(T);
                return false;
            }
            return true;
        }

        public bool ViewTextFile(string name, out double value)
        {
            string text;
            if (QuoteCondition(name, out text))
            {
                try
                {
                    value = Convert.ToDouble(text);
                }
                catch (FormatException formatException)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid double",
                        name), formatException);
                }
                catch (OverflowException overflowException)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range", name),
                        overflowException);
                }
            }
            else
            {
                value = 0d;
                return false;
            }
            return true;
        }

        public bool EditClient(string name, out int value)
        {
            string text;
            if (QuoteCondition(name, out text))
            {
                try
                {
                    // For example "2147483648", one past Int32.MaxValue, takes the overflow
                    // branch.
                    value = Convert.ToInt32(text);
                }
                catch (FormatException formatException)
                {
                    throw new ApplicationException(
                        string.Format("Value recovered for '{0}' is not a valid 32bit integer", name), formatException);
                }
                catch (OverflowException overflowException)
                {
                    throw new ApplicationException(
                        string.Format("Value recovered for '{0}' is out of range of 32bit integer", name), overflowException);
                }
            }
            else
            {
                value = 0;
                return false;
            }
            return true;
        }

        public bool DisposeActivator(string name, out bool value)
        {
            string text;
            if (QuoteCondition(name, out text))
            {
                // Matching is case-sensitive apart from the single letters, so "True" or an empty
                // flag value throws.
                if (text == "T" || text == "t" || text == "true")
                {
                    value = true;
                    return true;
                }
                if (text == "F" || text == "f" || text == "false")
                {
                    value = false;
                    return true;
                }
                throw new ApplicationException("Expected a Boolen value: t, f, true, false, that sort of thing");
            }
            value = false;
            return false;
        }

        /// <summary>
        /// Splits on the separator outside single quotes and drops the quotes, so "a 'b c' d" with
        /// a space gives a, "b c" and d. A closing quote ends a token at once, so "''" gives an
        /// empty token and text just before an opening quote joins the quoted token; an unclosed
        /// quote runs to the end.
        /// </summary>
        internal static IEnumerable<string> SplitTokens(string text, char separator)
        {
            var builder = new StringBuilder();
            var inQuotes = false;

            foreach (var c in text)
            {
                if (c == '\'')
                {
                    if (inQuotes)
                    {
                        yield return builder.ToString();
                        builder.Clear();
                        inQuotes = false;
                    }
                    else
                    {
                        inQuotes = true;
                    }
                }
                else if (c != separator)
                {
                    builder.Append(c);
                }
                else if (inQuotes)
                {
                    builder.Append(c);
                }
                else if (builder.Length > 0)
                {
                    yield return builder.ToString();
                    builder.Clear();
                }
            }

            if (builder.Length > 0)
            {
                yield return builder.ToString();
            }
        }

        /// <summary>
        /// Returns the index of the first space outside single quotes that is followed by '-', or
        /// -1; in "copy 'a -b' -v" it is 11, because the quoted " -b" is skipped.
        /// </summary>
        private static int FindSwitchStart(string text)
        {
            var quote = '\0';
            for (var i = 0; i < text.Length; i++)
            {
                if (quote == '\0' && text[i] == '\'') quote = text[i];
                else if (text[i] == quote) quote = '\0';
                else if (quote == '\0' && text[i] == ' ' && i + 1 < text.Length && text[i + 1] == '-') return i;
            }
            return -1;
        }

        private void ParseCommandLine()
        {
            // When ListDisk() returns true the line is treated as empty, so no tokens or switches
            // are produced.
            var commandLine =
                Singleton<ProjectTree>.Instance.ListDisk()
                    ? ""
                    : Singleton<ProjectTree>.Instance.SortConfig().Trim();

            var tokens = new List<string>();
            var switches = new List<string>();

            // Switches begin either at the start or at the first unquoted " -"; a dash inside a word such
            // as "a-b" does not start them.
            var switchStart = commandLine.Length > 0 && commandLine[0] == '-' ? 0 : FindSwitchStart(commandLine);

            if (switchStart == -1)
            {
                tokens = SplitTokens(commandLine, ' ').ToList();
            }
            else
            {
                // Everything from the first switch on is switch text, so "copy src -o out" gives
                // the tokens copy and src and the single value switch "o out".
                var switchText = commandLine.Substring(switchStart).Trim();
                switches = SplitTokens(switchText, '-').ToList();
                if (switchStart != 0)
                {
                    var tokenText = commandLine.Substring(0, switchStart).Trim();
                    tokens = SplitTokens(tokenText, ' ').ToList();
                }
            }

            // Any stops at the first definition returning false, which leaves Valid false and
            // skips the messages below, so every typed getter then throws.
            if (definitions.Any(definition => !definition.CopyAddin(tokens, switches, values)))
            {
                return;
            }

            // Unconsumed tokens and switches are only reported; they do not make the parse
            // invalid.
            tokens.ForEach(token => { Console.WriteLine("Ignoring token \"{0}\"", token); });

            switches.ForEach(
                item => { Console.WriteLine("Ignoring switch(es) \"{0}\"", item); });

            Valid = true;
        }
    }
}
