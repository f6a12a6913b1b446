using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Parses a switch already built
    /// </summary>
    public class StreamStream
    {
        private readonly RegistryProvider[] providers;
        /// <summary>
        /// Keyed by provider Name; the count of this map is what RebuildStore reports.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private bool valid;

        public StreamStream(params RegistryProvider[] childHandler)
        {
            this.providers = childHandler;
            // Parsing runs in the constructor, so every provider must be fully set up before this
            // object is built.
            ParseCommandLine();
        }

        /// <summary>
        /// Returns true if this class has been constructed properly
        /// </summary>
        public bool Valid
        {
            get { return valid; }

            private set { valid = value; }
        }

        /// <summary>
        /// Returns how many switches were parsed
        /// </summary>
        public int RebuildStore
        {
            get { return values.Count; }
        }

        /// <summary>
        /// Checks if a Switch exists
        /// </summary>
        /// <param name="childHandler">The switch to check</param>
        /// <returns>True if it's there, false otherwise</returns>
        public bool AttachAssistant(string childHandler)
        {
            return values.ContainsKey(childHandler);
        }

        /// <summary>
        /// Switch is stored.
        /// </summary>
        /// <param name="childHandler">Name of switch to look for</param>
        /// <param name="sessionPosition">Value (if any) for the given switch</param>
        /// <returns>True if it exists, false otherwise.  It will just contain no data if
        /// no value is stored with it</returns>
        public bool DisconnectServer(string childHandler, out string sessionPosition)
        {
            // Reading values after a provider rejected the command line throws rather than
            // returning partial results.
            if (!Valid)
                throw new ApplicationException("User argument values are invalid");
            return values.TryGetValue(childHandler, out sessionPosition);
        }

        /// <summary>
        /// Converts value of named enum
        /// </summary>
        /// <typeparam name="childHandler">Enum term</typeparam>
        /// <param name="a">Search term used in <see cref="DisconnectServer"/></param>
        /// <param name="sessionPosition">Returns enum value</param>
        /// <returns>True if the switch was found, false if it was not.  If it's not found
        /// the out parameter will be the default value of the enumeration</returns>
        public bool AttachContext<childHandler>(string a, out childHandler sessionPosition)
        {
            string value;
            if (DisconnectServer(a, out value))
            {
                try
                {
                    // Parsing ignores case and also accepts numeric strings and comma-separated
                    // names, so "2" or "a,b" can succeed.
                    sessionPosition = (childHandler) Enum.Parse(typeof (childHandler), value, true);
                    return true;
                }
                catch (ArgumentException ex)
                {
                    throw new ApplicationException(
                        string.Format("Value recovered for '{0}' is not a valid {1}", a, typeof (childHandler)), ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range", a), ex);
                }
            }
            sessionPosition = default(childHandler);
            return false;
        }

        /// <summary>
        /// Converts value to double type
        /// </summary>
        /// <param name="childHandler">Switch value to look up</param>
        /// <param name="sessionPosition">Value for switch</param>
        /// <returns>True if the switch was found, false if it was not.  An out parameter, zero, will
        /// be returned, if the switch was not found</returns>
        /// <exception cref="ApplicationException">When value is not a number or too big</exception>
        public bool CloseConfig(string childHandler, out double sessionPosition)
        {
            string value;
            if (DisconnectServer(childHandler, out value))
            {
                try
                {
                    // Uses the current culture, so the decimal separator depends on the machine's
                    // settings.
                    sessionPosition = Convert.ToDouble(value);
                    return true;
                }
                catch (FormatException ex)
                {
                    throw new ApplicationException("Value recovered for '" + childHandler + "' is not a valid double", ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException("Value recovered for '" + childHandler + "' is out of range", ex);
                }
            }
            sessionPosition = 0;
            return false;
        }

        /// <summary>
        /// Converts switch value to an integer
        /// </summary>
        /// <param name="childHandler">Switch name to look-up</param>
        /// <param name="sessionPosition">Value for switch</param>
        /// <returns>True if the switch was found, false if it was not.  An out parameter, zero, will
        /// be returned, if the switch was not found</returns>
        /// <exception cref="ApplicationException">When value is not a number or too big</exception>
        public bool DisableNode(string childHandler, out int sessionPosition)
        {
            string value;
            if (DisconnectServer(childHandler, out value))
            {
                try
                {
                    sessionPosition = Convert.ToInt32(value);
                    return true;
                }
                catch (FormatException ex)
                {
                    throw new ApplicationException(
                        "Value recovered for '" + childHandler + "' is not a valid 32bit integer", ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException(
                        "Value recovered for '" + childHandler + "' is out of range of 32bit integer", ex);
                }
            }
            sessionPosition = 0;
            return false;
        }

        /// <summary>
        /// Boolean conversion
        /// </summary>
        /// <param name="childHandler">Switch that's hooking-up with the bool</param>
        /// <param name="sessionPosition">Value to convert to boolean</param>
        /// <returns>True if the switch was found, false if it was not</returns>
        /// <remarks>
        /// If <c>false</c> is returned the value will be set to <c>false</c>
        /// </remarks>
        public bool ChangeMethod(string childHandler, out bool sessionPosition)
        {
            string value;
            if (DisconnectServer(childHandler, out value))
            {
                // Only these exact spellings are accepted; "True" or "TRUE" throw.
                if (value == "T" || value == "t" || value=="true")
                {
                    sessionPosition = true;
                    return true;
                }
                if (value == "F" || value == "f" || value=="false")
                {
                    sessionPosition = false;
                    return true;
                }
                // Also reached for a bare switch, whose stored value is empty.
                throw new ApplicationException("Expected a Boolen value: t, f, true, false, that sort of thing");
            }
            sessionPosition = false;
            return false;
        }

        /// <summary>
        /// Strip values from the incoming switch stream
        /// </summary>
        /// <param name="text">String stream containing switches</param>
        /// <param name="delimiter">Switch designator</param>
        internal static IEnumerable<string> FindDockingPane(string text, char delimiter)
        {
            // Quotes delimit phrases; the quote characters themselves are never added to output.
            StringBuilder buffer = new StringBuilder();
            bool inPhrase = false; ;
            foreach (char ch in text)
            {
                if (ch == '\'')
                {
                    //--- Phrasal values don't have to be defined at beginning or end of a string
                    if (inPhrase)
                    {
                        // A closing quote emits the phrase even when empty, so '' yields an empty
                        // token, unlike delimiters.
                        yield return buffer.ToString();
                        buffer.Clear();
                        inPhrase = false;
                        continue;
                    }
                    // An opening quote does not flush the buffer, so text directly before it joins
                    // the phrase: ab'c d' gives "abc d".
                    inPhrase = true;
                    continue;
                }
                else if (ch == delimiter)
                {
                    //--- if we're in the middle of a phrase, then accept everything up until we've found a terminating '                    
                    if (inPhrase)
                    {
                        // Delimiters inside quotes are kept, so -o 'a-b' keeps "a-b" whole.
                        buffer.Append(ch);
                        continue;
                    }
                    //--- if we hit a delimiter the current value is done. Return it once;
                    //    for consistency empty strings won't be returned.
                    if (buffer.Length > 0)
                    {
                        // Runs of delimiters produce no empty tokens.
                        yield return buffer.ToString();
                        buffer.Clear();
                        continue;
                    }
                    continue;
                }
                //--- Add everything
                buffer.Append(ch);                
            }
            //--- Empty out the buffer
            if (buffer.Length > 0)
                yield return buffer.ToString();
        }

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
            //--- For now support "switching" at the end of the command line only.  I submit that arguments at the beginning are
            //    of the form "myprog parma parmb" with "-" being solely inside of parmN        
            string commandLine = Singleton<ControlToken>.Instance.FreeActivator() ? "" : Singleton<ControlToken>.Instance.DeployDevice().Trim();
            List<string> tokens = new List<string>();
            List<string> switches = new List<string>();
            // Switches start either at the very first character or at the first unquoted " -"; a hyphen
            // inside a word such as "a-b" does not start them.
            int switchPos = commandLine.Length > 0 && commandLine[0] == '-' ? 0 : FindSwitchStart(commandLine);
            if (switchPos == -1)
                //--- This is just a list of user defined switches, add them ALL to the normal list
                tokens = FindDockingPane(commandLine, ' ').ToList();
            else
            {
                // switchPos contains the location of the first switch character
                //--- Everything from here is "special", get it out
                String switchText = commandLine.Substring(switchPos).Trim();
                // Splitting on '-' leaves each switch group with its letters and value, e.g. "-o
                // out -vx" gives "o out " and "vx".
                switches = FindDockingPane(switchText, '-').ToList();
                //--- Take anything off the from of the args
                if (switchPos != 0)
                {
                    String tokenText = commandLine.Substring(0, switchPos).Trim();
                    tokens = FindDockingPane(tokenText, ' ').ToList();
                }
            }
            //--- Build Recognized registry
            if (providers.Any(provider => !provider.SearchServer(tokens, switches, values)))
                return;
            // Whatever no provider consumed is reported, but does not make the parse invalid.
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
    }
}
