using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>Class to parse user arguments</summary>
    /// Splits user arguments by spaces unless there are dash switches. If there are dash switches then the user
    /// arguments are split by these switches.
    public class PluginInvoker
    {
        #region Private Data Members
        /// <summary>
        /// One definition per expected switch set; parsing is valid only if every one accepts the
        /// split tokens and switches.
        /// </summary>
        private readonly StubContext[] argTypes;
        /// <summary>
        /// Filled by the definitions while parsing, keyed by switch name; the parser itself never
        /// writes to it.
        /// </summary>
        private readonly Dictionary<string, string> switchValues = new Dictionary<string, string>();
        private bool valid;

        #endregion

        #region Constructor

        /// <summary>Create an instance of the ArgProvider class</summary>
        /// <param name="context">User's arguments</param>
        /// <param name="args">Bunch of command-line switch base requirements</param>
        public PluginInvoker(string context, params StubContext[] args)
        {
            argTypes = args;
            // Parsing runs in the constructor, so Valid and the switch values are fixed once
            // construction returns.
            SplitArguments(context);
        }

        /// <summary>Create an instance of the ArgProvider class</summary>
        /// <param name="args">Bunch of command-line switch base requirements</param>
        public PluginInvoker(params StubContext[] args)
        {
            argTypes = args;
            // When BuildBitmap() returns true an empty string is parsed, which yields no tokens
            // and no switches.
            SplitArguments(Singleton<DeploymentCollection>.Instance.BuildBitmap() ? "" : Singleton<DeploymentCollection>.Instance.CloseToolbox().Trim());
        }

        #endregion

        #region Public Members

        /// <summary> Gets whether the user's arguments satisfy the args base requirements, i.e., that the parsing was successful</summary>
        public bool Valid
        {
            get { return valid; }
            private set { valid = value; }
        }

        /// <summary> The number of switches contained in the user arguments</summary>
        public int ListView => switchValues.Count;

        /// <summary> Has the value of the switch 'key' been set in the user arguments?</summary>
        public bool CleanFunction(string key)
        {
            return switchValues.ContainsKey(key);
        }

        /// <summary> Try and get the switch's value from the user arguments</summary>
        /// <param name="switchKey">The name of the switch to get</param>
        /// <param name="switchValue">The value of the switch from the user arguments</param>
        /// <returns>
        /// true if the value for the switch was extracted successfully from the user arguments, otherwise false
        /// </returns>
        public bool JoinMemory(string switchKey, out string switchValue)
        {
            // Throw if switches are not valid
            if (!Valid)
                throw new ApplicationException("User argument values are invalid");
            // A missing key returns false with a null value rather than throwing; only an invalid
            // parse throws.
            return switchValues.TryGetValue(switchKey, out switchValue);
        }

        /// <summary> Try and get the enum value for the given switch</summary>
        /// <typeparam name="T">The type of the Enum</typeparam>
        /// <param name="switchKey">The name of the switch to get</param>
        /// <param name="switchValue">The value of the switch from the user arguments</param>
        /// <returns>
        /// true if the vlaue for the switch was extracted and successfully converted to an Enum type, otherwise false
        /// </returns>
        public bool UpdateDirectory<T>(string switchKey, out T switchValue)
        {
            string value;
            bool result;
            // Only a parse or range failure throws; an absent switch returns false with
            // default(T).
            if (JoinMemory(switchKey, out value))
                try
                {
                    // Parsing ignores case and accepts numeric text, so "1" can succeed even when
                    // no member has that value.
                    switchValue = (T) Enum.Parse(typeof(T), value, true);
                    result = true;
                }
                catch (ArgumentException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid {1}", switchKey,
                        typeof(T)), ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range", switchKey), ex);
                }
            else
            {
                switchValue = default(T);
                return false;
            }

            return result;
        }

        /// <summary> Try and get the double value for the given switch</summary>
        /// <param name="switchKey">The name of the switch to get</param>
        /// <param name="switchValue">The value of the switch from the user arguments</param>
        /// <returns>
        /// true if the value for the switch was extracted and successfully converted to an double type, otherwise false
        /// </returns>
        public bool EnableDisk(string switchKey, out double switchValue)
        {
            string value;
            bool result;
            if (JoinMemory(switchKey, out value))
                try
                {
                    switchValue = Convert.ToDouble(value);
                    result = true;
                }
                catch (FormatException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid double", switchKey), ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range", switchKey), ex);
                }
            else
            {
                switchValue = 0;
                return false;
            }

            return result;
        }

        /// <summary> Try and get the int value for the given switch</summary>
        /// <param name="switchKey">The name of the switch to get</param>
        /// <param name="switchValue">The value of the switch from the user arguments</param>
        /// <returns>
        /// true if the value for the switch was extracted and successfully converted to a 32 bit int, otherwise false
        /// </returns>
        public bool AddOutline(string switchKey, out int switchValue)
        {
            string value;
            bool result;
            if (JoinMemory(switchKey, out value))
                try
                {
                    // Convert.ToInt32 of a null value returns 0 instead of throwing, so a switch
                    // stored with null still reports success.
                    switchValue = Convert.ToInt32(value);
                    result = true;
                }
                catch (FormatException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid 32bit integer", switchKey), ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range of 32bit integer", switchKey), ex);
                }
            else
            {
                switchValue = 0;
                return false;
            }

            return result;
        }

        /// <summary> Try and get the uint value for the given switch</summary>
        /// <param name="switchKey">The name of the switch to get</param>
        /// <param name="switchValue">The value of the switch from the user arguments</param>
        /// <returns>
        /// true if the value for the switch was extracted and successfully converted to a 32 bit uint, otherwise false
        /// </returns>
        public bool AddDockingPane(string switchKey, out uint switchValue)
        {
            string value;
            bool result;
            if (JoinMemory(switchKey, out value))
                try
                {
                    // A negative number such as "-1" raises OverflowException here, not
                    // FormatException.
                    switchValue = Convert.ToUInt32(value);
                    result = true;
                }
                catch (FormatException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid 32bit unsigned integer", switchKey), ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range of 32bit unsigned integer", switchKey), ex);
                }
            else
            {
                switchValue = 0;
                return false;
            }

            return result;
        }

        /// <summary> Try and get the byte value for the given switch</summary>
        /// <param name="switchKey">The name of the switch to get</param>
        /// <param name="switchValue">The value of the switch from the user arguments</param>
        /// <returns>
        /// true if the value for the switch was extracted and successfully converted to an 8 bit unsigned int (i.e. byte), otherwise false
        /// </returns>
        public bool UpdateTreeNode(string switchKey, out byte switchValue)
        {
            string value;
            bool result;
            if (JoinMemory(switchKey, out value))
                try
                {
                    // Accepts 0 to 255; "256" overflows and is reported as out of range.
                    switchValue = Convert.ToByte(value);
                    result = true;
                }
                catch (FormatException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid 8bit unsigned integer", switchKey), ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range of 8bit unsigned integer", switchKey), ex);
                }
            else
            {
                switchValue = 0;
                return false;
            }

            return result;
        }

        /// <summary> Try and get the bool value for the given switch</summary>
        /// <param name="switchKey">The name of the switch to get</param>
        /// <param name="switchValue">The value of the switch from the user arguments</param>
        /// <returns>
        /// true if the value for the switch was extracted and successfully converted to a bool, otherwise false
        /// </returns>
        public bool GenerateMenuItem(string switchKey, out bool switchValue)
        {
            string value;
            if (JoinMemory(switchKey, out value))
            {
                // Matching is exact and case-sensitive: "T", "t" and "true" are accepted, but
                // "TRUE", "True", "1" and "yes" throw.
                if (value == "T" || value == "t" || value == "true")
                {
                    switchValue = true;
                    return true;
                }

                if (value == "F" || value == "f" || value == "false")
                {
                    switchValue = false;
                    return true;
                }

                // A switch present with an unrecognised value throws rather than returning false.
                throw new ApplicationException(
                    "Expected a Boolen value: t, f, true, false, that sort of thing");
            }

            switchValue = false;
            return false;
        }

        #endregion

        #region Private Members

        /// <summary> Splits the input string by a separator taking into account quoted sections</summary>
        /// <see cref="http://stackoverflow.com/questions/1707110/c-sharp-parsing-key-value-pairs-quotes-and-separators" />
        /// <remarks>
        /// If the input string is Title="Magic: the Gathering, Four Horsemen",BackupOnline=True,AutoDetermineType=True
        /// then you get 3 strings back after doing this:<br/>
        /// Title="Magic: the Gathering, Four Horsemen"<br/>
        /// BackupOnline=True<br/>
        /// AutoDetermineType=True<br/>
        /// As you can see the separating commas are contained in the quotes
        /// </remarks>
        /// <param name="arguments">Input string</param>
        /// <param name="separator">The character to separate on</param>
        /// <returns>An IEnumerable of strings</returns>
        internal static IEnumerable<string> ClearContext(string arguments, char separator)
        {
            var token = new StringBuilder();
            var inQuotes = false;
            // Remembers which quote opened the section, so a quote of the other kind inside it is
            // kept as text.
            var quoteChar = (char) 0;
            foreach (var character in arguments)
            {
                if (character == '"' || character == '\'')
                {
                    // A quote character that differs from the opening one falls through and is
                    // appended as an ordinary character.
                    if (!inQuotes || quoteChar == character)
                    {
                        if (inQuotes)
                        {
                            // A closing quote ends the token even with no separator after it, and
                            // the quoted text is returned untrimmed and may be empty; for example,
                            // ab"cd" yields "abcd".
                            yield return token.ToString();
                            token.Clear();
                            inQuotes = false;
                            continue;
                        }

                        inQuotes = true;
                        quoteChar = character;
                        continue;
                    }
                }

                // Repeated separators outside quotes produce no empty tokens, because only
                // non-empty tokens are yielded.
                if (character == separator)
                {
                    if (inQuotes)
                        token.Append(character);
                    else if (token.Length > 0)
                    {
                        var text = token.ToString().Trim();
                        token.Clear();
                        if (text.Length > 0)
                            yield return text;
                    }
                }
                else
                {
                    token.Append(character);
                }
            }

            // An unterminated quote still returns what was collected, trimmed, with the quote
            // itself dropped.
            if (token.Length > 0)
                yield return token.ToString().Trim();
        }

        #region Split Arguments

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

        /// <summary>Split user arguments either using spaces or, if there are switches, by spaces, dashes unless in quotes</summary>
        /// Splits user arguments by spaces unless there are dash switches. If there are dash switches then the user
        /// arguments are split by these switches.
        private void SplitArguments(string context)
        {
            var tokens = new List<string>();
            var switches = new List<string>();
            // Switches start either at the first character or at the first unquoted " -"; a dash inside a
            // word, as in "a-b", does not start them.
            var index = context.Length > 0 && context[0] == '-' ? 0 : FindSwitchStart(context);
            if (index == -1)
            {
                tokens = ClearContext(context, ' ').ToList();
            }
            else
            {
                var switchText = context.Substring(index).Trim();
                // Splitting on '-' drops the dashes, so "-n 5 -g" becomes "n 5" and "g"; a dash
                // inside a value outside quotes also splits it.
                switches = ClearContext(switchText, '-').ToList();
                if (index != 0)
                {
                    var tokenText = context.Substring(0, index).Trim();
                    tokens = ClearContext(tokenText, ' ').ToList();
                }
            }

            // Definitions run in order and Any stops at the first rejection, leaving Valid false
            // and later definitions unrun.
            if (argTypes.Any(argType => !argType.ListView(tokens, switches, switchValues)))
                return;
            // Definitions are expected to remove the entries they consume; whatever is left is
            // reported and ignored, not treated as an error.
            tokens.ForEach(token => Console.WriteLine("Ignoring token \"{0}\"", token));
            switches.ForEach(switchText => Console.WriteLine("Ignoring switch(es) \"{0}\"",
                switchText));
            Valid = true;
        }

        #endregion

        #endregion
    }
}
