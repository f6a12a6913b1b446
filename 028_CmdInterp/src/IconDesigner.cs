/*
 * Splits a command line into plain tokens and dash-led switches, hands both lists with a shared
 * name-to-value dictionary to each SolutionLoader through JoinAspect, and marks itself valid only
 * if every loader accepts. Parsing runs once, in the constructor, either on a given string or on
 * text taken from the DriveSerializer singleton. After construction, the typed getters read values
 * out of the dictionary through QuoteOptions and convert them. Those getters throw while the
 * instance is invalid. Anything left in the token and switch lists after the loaders run is
 * printed as ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    public delegate void StoreSet(IconDesigner args);
    public delegate void PartitionInfo();
    public class IconDesigner
    {
        /// <summary>
        /// Filled only by the loaders during ParseCommandLine, then read by the getters below.
        /// </summary>
        private readonly Dictionary<string, string> arguments = new Dictionary<string, string>();
        private readonly SolutionLoader[] parsers;

        private bool valid;

        /// <summary>
        /// Parses the given line at once, so Valid is settled when the constructor returns.
        /// </summary>
        public IconDesigner(string commandLine, params SolutionLoader[] parsers)
        {
            this.parsers = parsers;

            ParseCommandLine(commandLine);
        }

        public IconDesigner(params SolutionLoader[] parsers)
        {
            this.parsers = parsers;

            // When InsertIconAndTestStream returns true the line is empty, leaving zero tokens and
            // zero switches for the loaders.
            var file = Singleton<DriveSerializer>.Instance.InsertIconAndTestStream()
                           ? "" : Singleton<DriveSerializer>.Instance.AddDriveAndTestStream().Trim();

            ParseCommandLine(file);
        }

        public bool Valid
        {
            get { return valid; }
            private set { valid = value; }
        }

        public int InsertPane
        {
            get { return arguments.Count; }
        }

        /// <summary>
        /// Unlike QuoteOptions, this check works even when Valid is false.
        /// </summary>
        public bool LoadControl(string name)
        {
            return arguments.ContainsKey(name);
        }

        public bool QuoteOptions(string name, out string value)
        {
            // The Valid check makes every typed getter below throw, rather than return false, on
            // an instance whose loaders rejected the line.
            if (Valid) return arguments.TryGetValue(name, out value);

            throw new ApplicationException("User argument values are invalid");
        }

        /// <summary>
        /// Returns false with default(T) when the name is absent, but throws when it is present
        /// with a bad value. Parsing ignores case, so "red" and "RED" match the same member.
        /// </summary>
        public bool NavigateSolution<T>(string name, out T value)
        {
            string text;

            if (QuoteOptions(name, out text))
                try
                {
                    value = (T) Enum.Parse(typeof (T), text, true);
                    return true;
                }
                catch (ArgumentException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid {1}", name,
                                                                 typeof (T)), ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range", name),
                                                   ex);
                }

            value = default(T);

            return false;
        }

        public bool SplitStore(string name, out double value)
        {
            string text;

            if (QuoteOptions(name, out text))
                try
                {
                    value = Convert.ToDouble(text);
                    return true;
                }
                catch (FormatException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid double",
                                                                 name), ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range",
                                                                 name), ex);
                }

            value = 0.0;

            return false;
        }

        public bool DisconnectDialog(string name, out int value)
        {
            string text;

            if (QuoteOptions(name, out text))
                try
                {
                    value = Convert.ToInt32(text);
                    return true;
                }
                catch (FormatException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid 32bit integer",
                                                                 name), ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException(
                        string.Format("Value recovered for '{0}' is out of range of 32bit integer", name), ex);
                }

            value = 0;

            return false;
        }

        public bool SortForm(string name, out uint value)
        {
            string text;

            if (QuoteOptions(name, out text))
                try
                {
                    value = Convert.ToUInt32(text);
                    return true;
                }
                catch (FormatException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid 32bit unsigned integer", name), ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException(
                        string.Format("Value recovered for '{0}' is out of range of 32bit unsigned integer", name), ex);
                }

            value = 0;

            return false;
        }

        public bool LoadWindow(string name, out byte value)
        {
            string text;

            if (QuoteOptions(name, out text))
                try
                {
                    value = Convert.ToByte(text);
                    return true;
                }
                catch (FormatException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid 8bit unsigned integer", name), ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException(
                        string.Format("Value recovered for '{0}' is out of range of 8bit unsigned integer", name), ex);
                }

            value = 0;

            return false;
        }

        /// <summary>
        /// Only the six exact spellings below are accepted, so "True" or "yes" throws, not returns
        /// false.
        /// </summary>
        public bool QuoteSymbol(string name, out bool value)
        {
            string text;

            if (QuoteOptions(name, out text))
            {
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
        /// Splits text on separator while treating a '"' or '\'' pair as one unit. Quoted content
        /// is yielded untrimmed and may be empty. Unquoted pieces are trimmed and empty ones
        /// dropped. For example, a "b c" d split on ' ' gives "a", "b c", "d".
        /// </summary>
        internal static IEnumerable<string> RebuildImage(string text, char separator)
        {
            var token = new System.Text.StringBuilder();
            var inQuotes = false;
            var quote = '\0';

            foreach (var c in text)
            {
                if (c == '"' || c == '\'')
                {
                    // A quote of the other kind inside an open quote fails this test and is
                    // appended as an ordinary character.
                    if (!inQuotes || quote == c)
                    {
                        if (inQuotes)
                        {
                            yield return token.ToString();

                            token.Clear();
                            inQuotes = false;
                        }
                        else
                        {
                            // Text gathered before an opening quote is not flushed, so ab'cd'
                            // yields the single token "abcd".
                            inQuotes = true;
                            quote = c;
                        }

                        continue;
                    }
                }

                // With '-' as separator, "-x 1 -y 2" yields "x 1" and "y 2", so each switch string
                // carries its name and value together.
                if (c == separator)
                {
                    if (inQuotes)
                    {
                        token.Append(c);

                        continue;
                    }

                    if (token.Length <= 0)
                        continue;

                    var trimmed = token.ToString().Trim();

                    token.Clear();

                    if (trimmed.Length > 0)
                        yield return trimmed;
                }
                else token.Append(c);
            }

            // An unterminated quote ends up here and is yielded trimmed like any other piece.
            if (token.Length <= 0)
                yield break;

            yield return token.ToString().Trim();
        }

        private void ParseCommandLine(string commandLine)
        {
            List<string> tokens;
            List<string> switches;

            int switchStart;

            // A switch section starts either at position 0 when the whole line begins with a dash,
            // or at the first " -" pair outside quotes. A dash inside a word such as "a-b" is not
            // preceded by a space, so it stays part of the plain token.
            switchStart = commandLine.Length > 0 && commandLine[0] == '-' ? 0 : FindSwitchStart(commandLine);

            // No switch section: the whole line is plain tokens.
            if (switchStart == -1)
            {
                tokens = RebuildImage(commandLine, ' ').ToList();
                switches = new List<string>();
            }
            else
            {
                // switchStart points at the space before the dash, so Trim removes it and the text
                // begins with '-'.
                var text = commandLine.Substring(switchStart).Trim();
                switches = RebuildImage(text, '-').ToList();

                if (switchStart != 0)
                {
                    var text2 = commandLine.Substring(0, switchStart).Trim();
                    tokens = RebuildImage(text2, ' ').ToList();
                }
                else
                    tokens = new List<string>(0);
            }

            // Any stops at the first loader returning false, so later loaders never see the lists,
            // Valid stays false and nothing is reported as ignored.
            if (parsers.Any(parser => !parser.JoinAspect(tokens, switches, arguments))) return;

            // Whatever entries the loaders leave in the two lists are printed here.
            tokens.ForEach(ReportIgnoredToken);
            switches.ForEach(ReportIgnoredSwitch);

            Valid = true;
        }

        private static void ReportIgnoredToken(string token)
        {
            Console.WriteLine("Ignoring token \"{0}\"", token);
        }

        private static void ReportIgnoredSwitch(string switches)
        {
            Console.WriteLine("Ignoring switch(es) \"{0}\"", switches);
        }

        /// <summary>
        /// Returns the index of the first space directly followed by '-' outside quotes, or -1.
        /// Inside an open quote only the same quote character closes it.
        /// </summary>
        private static int FindSwitchStart(string text)
        {
            var inQuotes = false;
            var quote = '\0';

            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];

                if (c == '"' || c == '\'')
                {
                    if (!inQuotes)
                    {
                        inQuotes = true;
                        quote = c;
                    }
                    else if (quote == c)
                        inQuotes = false;
                }
                else if (!inQuotes && c == ' ' && i + 1 < text.Length && text[i + 1] == '-')
                    return i;
            }

            return -1;
        }
    }
}
