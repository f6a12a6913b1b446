namespace PRIRORA.CmdInterp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

#pragma warning disable CC0022 // Should dispose object
    /// <summary>
    /// A class for handling correct/incorrect parameter handling within a method
    /// </summary>
    /// <remarks>This tool is for dealing with parameter sets that need to be handled within a method,
    /// perhaps where there are multiple possible parameters applicable to an overall identified action for a method</remarks>
    public class StubLoader
#pragma warning restore CC0022 // Should dispose object
    {
        /// <summary>
        /// Represents the sites that interpret the tokens and switches
        /// </summary>
        private readonly ResourceSite[] sites;

        /// <summary>
        /// Represents a dictionary of the recognised key value data
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// Represents a bool value determining whether the last options were valid
        /// </summary>
        private bool valid;

        /// <summary>
        /// Initializes a new instance of the <see cref="StubLoader"/> class
        /// </summary>
        /// <param name="commandLine">Represents the command line to interpret</param>
        /// <param name="sites">Represents the specific sites expected to interpret the command line</param>
        public StubLoader(string commandLine, params ResourceSite[] sites)
        {
            // The array is kept as given, so changes the caller makes to it afterwards are seen by
            // later parsing.
            this.sites = sites;
            this.RebuildDialog(commandLine);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StubLoader"/> class
        /// </summary>
        /// <param name="sites">Represents the specific sites expected to interpret the command line</param>
        public StubLoader(params ResourceSite[] sites)
        {
            this.sites = sites;
            // When IncreaseReference returns true the command line is treated as empty; otherwise
            // the text from DisposeProject is parsed after trimming.
            this.RebuildDialog(PRIRORA.UtilsLib.Singleton<AddinEventArgs>.Instance.IncreaseReference() ? string.Empty : PRIRORA.UtilsLib.Singleton<AddinEventArgs>.Instance.DisposeProject().Trim());
        }

        /// <summary>
        /// Gets a value indicating whether the provided arguments were valid for the methods contract
        /// </summary>
        public bool Valid
        {
            get
            {
                return this.valid;
            }

            private set
            {
                this.valid = value;
            }
        }

        /// <summary>
        /// Gets the number of recognised parameters
        /// </summary>
        public int ProcessToolbar
        {
            get
            {
                return this.values.Count;
            }
        }

        /// <summary>
        /// Returns a bool value representing whether the argument key was provided by the user
        /// </summary>
        /// <param name="key">The key value of the argument to search for</param>
        /// <returns>True if the user provided a value for the given argument, false otherwise</returns>
        public bool ViewTeltanex(string key)
        {
            return this.values.ContainsKey(key);
        }

        /// <summary>
        /// Tries to retrieve a string value of a given argument
        /// </summary>
        /// <param name="key">The key value of the argument to search for</param>
        /// <param name="result">The value given by the user</param>
        /// <returns>True if the user provided an argument value, false otherwise</returns>
        public bool BuildQueue(string key, out string result)
        {
            // Every typed getter goes through here, so none of them can read values when parsing
            // was rejected by a site.
            if (!this.Valid)
            {
                throw new ApplicationException("User argument values are invalid");
            }

            // Returns false when the switch was never recorded; keys are matched with the
            // dictionary's default, case-sensitive comparison.
            return this.values.TryGetValue(key, out result);
        }

        /// <summary>
        /// Tries to retrieve an enumeration value of a given argument
        /// </summary>
        /// <typeparam name="TEnum">The enum value to return</typeparam>
        /// <param name="key">The key value of the argument to search for</param>
        /// <param name="result">The enumerated value given by the user</param>
        /// <returns>True if the user provided an argument value, false otherwise</returns>
        public bool ChangeToolbox<TEnum>(string key, out TEnum result)
        {
            if (this.BuildQueue(key, out string text))
            {
                try
                {
                    // Parsing ignores case, so "red" and "RED" give the same member; a numeric
                    // string such as "3" is also accepted even when no member has that value.
                    result = (TEnum)Enum.Parse(typeof(TEnum), text, true);
                    return true;
                }
                catch (ArgumentException e)
                {
                    // Text that names no member, or is empty, is reported as a bad value for this
                    // key rather than as a missing key.
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid {1}", key, typeof(TEnum)), e);
                }
                catch (OverflowException e)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range", key), e);
                }
            }

            result = default(TEnum);
            return false;
        }

        /// <summary>
        /// Tries to retrieve a double value of a given argument
        /// </summary>
        /// <param name="key">The key value of the argument to search for</param>
        /// <param name="result">The double value given by the user</param>
        /// <returns>True if the user provided an argument value, false otherwise</returns>
        public bool ToggleDrive(string key, out double result)
        {
            if (this.BuildQueue(key, out string text))
            {
                try
                {
                    // Convert uses the current culture, so a decimal separator that is valid on
                    // one machine may fail on another.
                    result = Convert.ToDouble(text);
                    return true;
                }
                catch (FormatException e)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid double", key), e);
                }
                catch (OverflowException e)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range", key), e);
                }
            }

            result = 0;
            return false;
        }

        /// <summary>
        /// Tries to retrieve a 32bit integer value of a given argument
        /// </summary>
        /// <param name="key">The key value of the argument to search for</param>
        /// <param name="result">The 32bit integer value given by the user</param>
        /// <returns>True if the user provided an argument value, false otherwise</returns>
        public bool OpenProject(string key, out int result)
        {
            if (this.BuildQueue(key, out string text))
            {
                try
                {
                    // Surrounding whitespace is allowed, but fractions such as "1.5" are rejected
                    // as a format error rather than rounded.
                    result = Convert.ToInt32(text);
                    return true;
                }
                catch (FormatException e)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid 32bit integer", key), e);
                }
                catch (OverflowException e)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range of 32bit integer", key), e);
                }
            }

            result = 0;
            return false;
        }

        /// <summary>
        /// Tries to retrieve a 32bit unsigned integer value of a given argument
        /// </summary>
        /// <param name="key">The key value of the argument to search for</param>
        /// <param name="result">The 32bit unsigned integer value given by the user</param>
        /// <returns>True if the user provided an argument value, false otherwise</returns>
        public bool AddConnection(string key, out uint result)
        {
            if (this.BuildQueue(key, out string text))
            {
                try
                {
                    result = Convert.ToUInt32(text);
                    return true;
                }
                catch (FormatException e)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid 32bit unsigned integer", key), e);
                }
                catch (OverflowException e)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range of 32bit unsigned integer", key), e);
                }
            }

            result = 0u;
            return false;
        }

        /// <summary>
        /// Tries to retrieve a 8bit unsigned integer value of a given argument
        /// </summary>
        /// <param name="key">The key value of the argument to search for</param>
        /// <param name="result">The 8bit unsigned integer value given by the user</param>
        /// <returns>True if the user provided an argument value, false otherwise</returns>
        public bool ExitStub(string key, out byte result)
        {
            if (this.BuildQueue(key, out string text))
            {
                try
                {
                    // Anything outside 0 to 255, such as "256" or "-1", raises the out-of-range
                    // error.
                    result = Convert.ToByte(text);
                    return true;
                }
                catch (FormatException e)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid 8bit unsigned integer", key), e);
                }
                catch (OverflowException e)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range of 8bit unsigned integer", key), e);
                }
            }

            result = 0;
            return false;
        }

        /// <summary>
        /// Tries to retrieve a boolean value of a given argument
        /// </summary>
        /// <param name="key">The key value of the argument to search for</param>
        /// <param name="result">The boolean value given by the user</param>
        /// <returns>True if the user provided an argument value, false otherwise</returns>
        public bool HideSymbol(string key, out bool result)
        {
            if (this.BuildQueue(key, out string text))
            {
                // Only these six exact spellings are accepted; "TRUE", "yes" or "1" fall through
                // to the exception.
                if (text == "T" || text == "t" || text == "true")
                {
                    result = true;
                    return true;
                }
                else if (text == "F" || text == "f" || text == "false")
                {
                    result = false;
                    return true;
                }
                else
                {
                    // A switch that is present but unrecognised is an error, not a false result.
                    throw new ApplicationException("Expected a Boolen value: t, f, true, false, that sort of thing");
                }
            }

            result = false;
            return false;
        }

        /// <summary>
        /// Iterator method to obtain line values
        /// </summary>
        /// <param name="line">Represents the line to read value from</param>
        /// <param name="separator">Represents the separator character to use</param>
        /// <returns>The next line value</returns>
        internal static IEnumerable<string> ExtractLine(string line, char separator)
        {
            // Splits the line on the separator, treating a run of text inside single or double
            // quotes as one value.
            StringBuilder builder = new StringBuilder();
            bool inString = false;
            char quoteType = '\0';
            for (int i = 0; i < line.Length; i++)
            {
                char current = line[i];

                // A quote only closes the string when it matches the opening quote, so "it's"
                // keeps its apostrophe inside double quotes.
                if ((current == '"' || current == '\'') && (!inString || quoteType == current))
                {
                    if (inString)
                    {
                        // Quoted values are yielded untrimmed and even when empty, so "" gives an
                        // empty string while bare runs of separators give nothing.
                        yield return builder.ToString();
                        builder.Clear();
                        inString = false;
                    }
                    else
                    {
                        inString = true;
                        quoteType = current;
                    }

                    continue;
                }

                if (current == separator)
                {
                    if (inString)
                    {
                        builder.Append(current);
                    }
                    else if (builder.Length > 0)
                    {
                        // Unquoted values are trimmed, and an empty builder yields nothing, which
                        // makes repeated separators act as one.
                        string value = builder.ToString().Trim();
                        builder.Clear();
                        if (value.Length > 0)
                        {
                            yield return value;
                        }
                    }

                    continue;
                }

                // build string output
                builder.Append(current);
            }

            // An unterminated quote still yields its text here, but trimmed, unlike a closed
            // quote.
            if (builder.Length > 0)
            {
                yield return builder.ToString().Trim();
            }
        }

        private static int FindSwitchStart(string text)
        {
            var quote = '\0';
            for (var i = 0; i < text.Length; i++)
            {
                if (quote == '\0' && (text[i] == '"' || text[i] == '\'')) quote = text[i];
                else if (text[i] == quote) quote = '\0';
                else if (quote == '\0' && text[i] == ' ' && i + 1 < text.Length && text[i + 1] == '-') return i;
            }
            return -1;
        }

        /// <summary>
        /// Pulls apart and interprets the argument values provided
        /// </summary>
        /// <param name="commandLine">Represents the command line to interpret</param>
        private void RebuildDialog(string commandLine)
        {
            List<string> tokens = new List<string>();
            List<string> options = new List<string>();

            // Switches start at the first character when the line begins with '-', otherwise at
            // the first unquoted " -"; a '-' inside a word such as "a-b" does not start them.
            int switchBegin = commandLine.Length > 0 && commandLine[0] == '-'
                ? 0
                : FindSwitchStart(commandLine);

            if (switchBegin == -1)
            {
                tokens = ExtractLine(commandLine, ' ').ToList();
            }
            else
            {
                string switchSection = commandLine.Substring(switchBegin).Trim();
                // Splitting on '-' means a switch value containing a dash must be quoted, or it is
                // cut into separate options.
                options = ExtractLine(switchSection, '-').ToList();

                if (switchBegin != 0)
                {
                    string tokenSection = commandLine.Substring(0, switchBegin).Trim();
                    tokens = ExtractLine(tokenSection, ' ').ToList();
                }
            }

            // A site returning false rejects the command line; Any stops at the first rejection,
            // so later sites are never called and Valid stays false.
            bool Callback(ResourceSite site) => !site.ProcessToolbar(tokens, options, this.values);

            if (this.sites.Any(Callback))
            {
                return;
            }

            // Sites are expected to remove what they consume, so whatever remains in the lists
            // here is reported as ignored.
            tokens.ForEach(
                delegate (string item)
                {
                    System.Console.WriteLine("Ignoring token \"{0}\"", item);
                });

            options.ForEach(
                delegate (string item)
                {
                    System.Console.WriteLine("Ignoring switch(es) \"{0}\"", item);
                });

            // Set only after every site accepted, so a StubLoader whose sites rejected the input
            // throws from every getter.
            this.Valid = true;
        }
    }
}
