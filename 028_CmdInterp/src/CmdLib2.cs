using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// A class to process command lines
    /// </summary>
    public class PageDesigner
    {
        /// <summary>
        /// The valid switches that may be passed in on the command line.
        /// </summary>
        private readonly BookmarkCollection[] validSwitches;

        /// <summary>
        /// Collection of switches specified on the command line 
        /// </summary>
        private readonly Dictionary<string, string> switches = new Dictionary<string, string>();

        /// <summary>
        /// Indicates whether the command line is valid
        /// </summary>
        private bool valid;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageDesigner"/> class, loading switches from the specified command line
        /// </summary>
        /// <param name="commandLine">The command line to parse</param>
        /// <param name="validSwitches">Collection of valid switches</param>
        public PageDesigner(string commandLine, params BookmarkCollection[] validSwitches)
        {
            this.validSwitches = validSwitches;
            DisconnectEmulator(commandLine);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PageDesigner"/> class, retrieving and loading the command line
        /// </summary>
        /// <param name="validSwitches">Collection of valid switches</param>
        public PageDesigner(params BookmarkCollection[] validSwitches)
        {
            this.validSwitches = validSwitches;
            // When ShowAction returns true, parsing starts from an empty line, which yields no
            // tokens or switches; whether Valid becomes true then depends only on the valid-switch
            // definitions.
            DisconnectEmulator(Singleton<ResourceEditor>.Instance.ShowAction() ? "" : Singleton<ResourceEditor>.Instance.LoadPlugin().Trim());
        }

        /// <summary>
        /// Gets or sets a value indicating whether valid switches were received.
        /// </summary>
        /// <value><c>true</c> if valid, otherwise <c>false</c></value>
        public bool Valid
        {
            get
            {
                return valid;
            }

            private set
            {
                valid = value;
            }
        }

        /// <summary>
        /// Gets the count of valid switches received.
        /// </summary>
        /// <value>The number of valid switches.</value>
        public int FreeControl
        {
            // Counts entries the valid-switch definitions placed in the dictionary, not raw
            // switches typed on the line.
            get { return switches.Count; }
        }

        /// <summary>
        /// Determines whether the command line contained the specified string
        /// </summary>
        /// <param name="switchName">The switch to check for</param>
        /// <returns><c>true</c> if command line switches contain the specified value</returns>
        public bool CleanComponent(string switchName)
        {
            // Does not check Valid, so this can be called on an invalid command line, unlike the
            // getters.
            return switches.ContainsKey(switchName);
        }

        /// <summary>
        /// Query the specified switch. The return value indicates whether the value exists within the command line.
        /// </summary>
        /// <param name="switchName">Switch whose value to retrieve</param>
        /// <param name="value">When this method returns, contains the value associated with the specified switch (on the command line),
        ///  if the switch is present; otherwise, null</param>
        /// <returns><c>true</c> if command line switches contain the specified value</returns>
        /// <exception cref="ApplicationException">If the command line was not valid</exception>
        public bool DisconnectXmlFile(string switchName, out string value)
        {
            // Every typed getter goes through this method, so all of them throw on an invalid
            // command line rather than reporting the switch as absent.
            if (!Valid)
            {
                throw new ApplicationException("User argument values are invalid");
            }

            return switches.TryGetValue(switchName, out value);
        }

        /// <summary>
        /// Query a switch and convert its associated command line value to an Enum value. The return value indicates whether the value exists within the command line.
        /// </summary>
        /// <typeparam name="T">The Enum type to which to convert the command line value of the specified switch</typeparam>
        /// <param name="switchName">Switch whose command line value is to be converted</param>
        /// <param name="result">When this method returns, contains the value as Enum type T associated with the specified switch (on the command line),
        ///  if the switch is present; otherwise, the default value of T</param>
        /// <returns><c>true</c> if command line switches contain the specified switch</returns>
        /// <exception cref="ApplicationException">If the command line was not valid or value could not be converted to Enum type</exception>
        public bool SortTemplate<T>(string switchName, out T result)
        {
            string value;
            if (DisconnectXmlFile(switchName, out value))
            {
                try
                {
                    // Parsing ignores case, and Enum.Parse also accepts numeric text, so "2"
                    // converts even if no member has that value.
                    result = (T)Enum.Parse(typeof(T), value, true);
                    return true;
                }
                catch (ArgumentException ae)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid {1}", switchName, typeof(T)), ae);
                }
                catch (OverflowException oe)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range", switchName), oe);
                }
            }
            else
            {
                result = default(T);
                return false;
            }
        }

        /// <summary>
        /// Query a switch and convert its associated command line value to a double. The return value indicates whether the value exists within the command line.
        /// </summary>
        /// <param name="switchName">Switch whose command line value is to be converted</param>
        /// <param name="result">When this method returns, contains the value as a double (on the command line),
        ///  if the switch is present; otherwise, the default value of a double</param>
        /// <returns><c>true</c> if command line switches contain the specified switch</returns>
        /// <exception cref="ApplicationException">If the command line was not valid or value could not be converted to System.Double</exception>
        public bool ReducePane(string switchName, out double result)
        {
            string value;
            if (DisconnectXmlFile(switchName, out value))
            {
                try
                {
                    // Convert uses the current culture, so the decimal separator expected depends
                    // on the machine's settings.
                    result = Convert.ToDouble(value);
                    return true;
                }
                catch (FormatException fe)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid double", switchName), fe);
                }
                catch (OverflowException oe)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range", switchName), oe);
                }
            }
            else
            {
                result = default(double);
                return false;
            }
        }

        /// <summary>
        /// Query a switch and convert its associated command line value to an integer. The return value indicates whether the value exists within the command line.
        /// </summary>
        /// <param name="switchName">Switch whose command line value is to be converted</param>
        /// <param name="result">When this method returns, contains the value as an integer (on the command line),
        ///  if the switch is present; otherwise, the default value of an integer</param>
        /// <returns><c>true</c> if command line switches contain the specified switch</returns>
        /// <exception cref="ApplicationException">If the command line was not valid or value could not be converted to System.Int32</exception>
        public bool ViewEmulator(string switchName, out int result)
        {
            string value;
            if (DisconnectXmlFile(switchName, out value))
            {
                try
                {
                    // A switch present but with a null value converts to 0 via Convert, so
                    // presence is reported as true with a zero result.
                    result = Convert.ToInt32(value);
                    return true;
                }
                catch (FormatException fe)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid 32bit integer", switchName), fe);
                }
                catch (OverflowException oe)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range of 32bit integer", switchName), oe);
                }
            }
            else
            {
                result = default(int);
                return false;
            }
        }

        /// <summary>
        /// Query a switch and convert its associated command line value to a byte. The return value indicates whether the value exists within the command line.
        /// </summary>
        /// <param name="switchName">Switch whose command line value is to be converted</param>
        /// <param name="result">When this method returns, contains the value as a byte (on the command line),
        ///  if the switch is present; otherwise, the default value of a byte</param>
        /// <returns><c>true</c> if command line switches contain the specified switch</returns>
        /// <exception cref="ApplicationException">If the command line was not valid or value could not be converted to System.Byte</exception>
        public bool FreeSelection(string switchName, out byte result)
        {
            string value;
            if (DisconnectXmlFile(switchName, out value))
            {
                try
                {
                    result = Convert.ToByte(value);
                    return true;
                }
                catch (FormatException fe)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid 8bit unsigned integer", switchName), fe);
                }
                catch (OverflowException oe)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range of 8bit unsigned integer", switchName), oe);
                }
            }
            else
            {
                result = default(byte);
                return false;
            }
        }

        /// <summary>
        /// Query a switch and convert its associated command line value to a bool. The return value indicates whether the value exists within the command line.
        /// </summary>
        /// <param name="switchName">Switch whose command line value is to be converted</param>
        /// <param name="result">When this method returns, contains the value as a bool (on the command line) - where the command line value is "t" or "T" or "true",
        ///  if the switch is present; otherwise, the default value of a bool</param>
        /// <returns><c>true</c> if command line switches contain the specified switch</returns>
        /// <exception cref="ApplicationException">If the command line was not valid or value was not recognized as a representation of a bool</exception>
        public bool RebuildForm(string switchName, out bool result)
        {
            string value;
            if (DisconnectXmlFile(switchName, out value))
            {
                // Matching is exact and case-sensitive for the long forms: "True" or "FALSE"
                // throw, while "T" and "F" are accepted.
                if (value == "T" || value == "t" || value == "true")
                {
                    result = true;
                    return true;
                }
                else if (value == "F" || value == "f" || value == "false")
                {
                    result = false;
                    return true;
                }
                else
                {
                    throw new ApplicationException("Expected a Boolen value: t, f, true, false, that sort of thing");
                }
            }
            else
            {
                // An absent switch reads as false and returns false, so callers must check the
                // return value to tell absent from an explicit "f".
                result = false;
                return false;
            }
        }

        /// <summary>
        /// Splits the command line into meaningful parts.
        /// </summary>
        /// <param name="text">The string to split</param>
        /// <param name="separator">The word breaking character</param>
        /// <returns>An IEnumerable{string} containing the command line parts in the order encountered</returns>
        internal static IEnumerable<string> OrderSymbol(string text, char separator)
        {
            var part = new StringBuilder();
            bool inQuotes = false;
            char quoteChar = '\0';

            foreach (char c in text)
            {
                // A quote opens a quoted part only when not already quoted, and closes it only
                // when it matches the opening character, so a single quote inside double quotes
                // (or the reverse) is kept as text.
                if ((c == '"' || c == '\'') && (!inQuotes || quoteChar == c))
                {
                    if (inQuotes)
                    {
                        // closing quote ends the quoted part
                        yield return part.ToString();
                        part.Clear();
                        inQuotes = false;
                    }
                    else
                    {
                        inQuotes = true;
                        quoteChar = c;
                    }
                }
                else if (c == separator)
                {
                    // Separators inside quotes are kept; outside quotes, runs of separators
                    // produce no empty parts because a part is emitted only when it has content.
                    if (inQuotes)
                    {
                        part.Append(c);
                    }
                    else if (part.Length > 0)
                    {
                        string value = part.ToString().Trim();
                        part.Clear();
                        if (value.Length > 0)
                        {
                            yield return value;
                        }
                    }
                }
                else
                {
                    part.Append(c);
                }
            }

            // An unclosed quote still yields its text here, trimmed like an unquoted part.
            if (part.Length > 0)
            {
                yield return part.ToString().Trim();
            }
        }

        // only splits out tokens on spaces and switch specifiers on dashes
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

        private void DisconnectEmulator(string commandLine)
        {
            var tokens = new List<string>();
            var switchParts = new List<string>();
            // A switch section exists only if the line starts with '-' or contains " -" (space
            // then dash); a dash inside a word such as "a-b" does not start one. Everything from
            // that point on is switch text, everything before it is plain tokens. Empty input
            // gives -1, so no switches and no tokens.
            int switchStart = commandLine.Length > 0 && commandLine[0] == '-' ? 0 : FindSwitchStart(commandLine);
            // get tokens and switches
            if (switchStart == -1)
            {
                tokens = OrderSymbol(commandLine, ' ').ToList();
            }
            else
            {
                string switchText = commandLine.Substring(switchStart).Trim(); // split switch at start
                // The switch text is split on '-', so each part holds one switch name plus
                // whatever follows it up to the next dash outside quotes. Example: "-a 1 -b 'x-y'"
                // gives "a 1" and "b" and "x-y", because the quoted part ends at its closing
                // quote.
                switchParts = OrderSymbol(switchText, '-').ToList(); // split switch at start
                if (switchStart != 0)
                {
                    string tokenText = commandLine.Substring(0, switchStart).Trim(); // split prior tokens on spaces
                    tokens = OrderSymbol(tokenText, ' ').ToList(); // split prior tokens on spaces
                }
            }

            // check both collections and only parse the ones we're expecting
            if (validSwitches.Any(validSwitch => !validSwitch.QuoteControl(tokens, switchParts, switches)))
            {
                return; // missing a switch we were expecting, so error
            }

            // These lines run only after every definition accepted, so ignored tokens and switches
            // are printed only for a valid command line.
            tokens.ForEach(AddProcess);
            switchParts.ForEach(BuildAddin);
            Valid = true;
        }

        // just output that we're ignoring a token
        private static void AddProcess(string token)
        {
            Console.WriteLine("Ignoring token \"{0}\"", token);
        }

        // just output that we're ignoring a switch
        private static void BuildAddin(string switchText)
        {
            Console.WriteLine("Ignoring switch(es) \"{0}\"", switchText);
        }
    }

    /// <summary>
    /// An event handler used to notify of parsed switch
    /// </summary>
    /// <param name="args">Custom event arguments</param>
    public delegate void DialogOptions(PageDesigner args);

    /// <summary>
    /// An event handler to use if command line switch is not in list of allowed switches
    /// </summary>
    public delegate void SelectionSet();
}
