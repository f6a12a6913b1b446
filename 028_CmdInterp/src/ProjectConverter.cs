/*
 * Parses a command line into positional tokens and dash-led switches, then answers typed queries
 * about named arguments. Construction does the whole parse: the text is cut at a leading dash or
 * at the first unquoted " -", tokens are split on spaces, and switches are split on dashes, with
 * quoted runs kept whole. Both lists and the shared dictionary go to each interpreter in turn.
 * Valid becomes true only if every interpreter succeeds. Each typed getter reads through
 * CloseDirectory, so it throws while Valid is false. A getter returns false with a zero or default
 * value for a missing key, and throws ApplicationException for text it cannot convert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using System.Text;


namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Represents a parsed collection of <c>ExecutableCommand</c> arguments
    /// </summary> 
    public class ProjectConverter
    {
        ///<summary>
        ///Interpreters that consume the parsed tokens and switches
        ///</summary>
        readonly ToolbarStream[] nameInstance;   
        //validation
        bool childOutput;

        ///<summary>
        ///If at least one argument is invalid, this property is false
        ///</summary>
        public bool Valid { 
            // Stays false from construction until BatchBuildNetwork reaches its last step, so a
            // failed parse leaves the whole object unusable for value lookups.
            get { return childOutput;}
            private set { childOutput = value;}
        }

        ///<summary>
        ///How many tokens are there?
        ///</summary>
        public int ExitContext { get {return handlerHandle.Count; }}

        ///<summary>
        ///Does a token exist?
        ///</summary>
        public bool ClearComponent(String nameInstance)
        {
            // Unlike the value getters, this check and the count do not look at Valid, so they
            // work even after a failed parse.
            return handlerHandle.ContainsKey(nameInstance);
        }

        ///<summary>
        /// Gets the string value of an argument
        ///</summary>
        public bool CloseDirectory(string nameInstance, out String handlerHandle)
        {
            // Every typed getter below goes through this method, so this single check guards all
            // value reads.
            if (!Valid)
            {
                throw new ApplicationException("User argument values are invalid");    
            }
            return this.handlerHandle.TryGetValue(nameInstance, out handlerHandle);
        }

        ///<summary>
        /// Gets the enum value of an argument
        ///</summary>
        public bool ViewAction<T>(String key, out T handlerHandle)
        {
            String nameInstance;
            if (CloseDirectory(key, out nameInstance))
            {
                try
                {
                    // Matching ignores case, so "red" and "RED" give the same member. If T is not
                    // an enum, Enum.Parse also throws ArgumentException, which is reported here as
                    // "not a valid T".
                    handlerHandle = (T)Enum.Parse(typeof(T), nameInstance, true);
                    return true;
                }
                catch (ArgumentException ex)
                {
                    throw new ApplicationException(
                        String.Format(
                            "Value recovered for '{0}' is not a valid {1}", 
                            key,
                            typeof(T)), 
                        ex);
                }
                catch (OverflowException ex)
                {
                    throw new ApplicationException(
                        String.Format(
                            "Value recovered for '{0}' is out of range", 
                            key), 
                        ex);
                }
            }
            else
            {
                // A missing key is not an error; the caller gets false and default(T).
                handlerHandle = default(T);
                return false;
            }
        }

        ///<summary>
        /// Gets the double value of an argument
        ///</summary>
        public bool FormatFile(string nameInstance, out double handlerHandle)
        {
            string cellValue;
            if(CloseDirectory(nameInstance, out cellValue))
            {
                try
                {
                    handlerHandle = Convert.ToDouble(cellValue);
                    return true;
                }
                catch(FormatException ex)
                {
                    throw new ApplicationException(
                        string.Format(
                            "Value recovered for '{0}' is not a valid double", 
                            nameInstance), 
                        ex);
                }
                catch(OverflowException ex)
                {
                    throw new ApplicationException(
                        string.Format(
                            "Value recovered for '{0}' is out of range",
                            nameInstance), 
                        ex);
                }
            }
            else 
            {
                handlerHandle = (double) 0.0;
                return false;
            }
        }

        ///<summary>
        ///Gets the int value of an argument
        ///</summary>
        public bool ExitMethod(string nameInstance, out int handlerHandle)
        {
            string cellValue;
            if(CloseDirectory(nameInstance, out cellValue))
            {
                try
                {
                    // For example, "42" gives 42, "4x" throws FormatException, and "3000000000"
                    // throws OverflowException.
                    handlerHandle = Convert.ToInt32(cellValue);
                    return true;
                }
                catch(FormatException ex)
                {
                    throw new ApplicationException(
                        string.Format(
                            "Value recovered for '{0}' is not a valid 32bit integer", 
                            nameInstance), 
                        ex);
                }
                catch(OverflowException ex)
                {
                    throw new ApplicationException(
                        string.Format(
                            "Value recovered for '{0}' is out of range of 32bit integer",
                            nameInstance), 
                        ex);
                }
            }
            else 
            {
                handlerHandle = 0;
                return false;
            }
        }

        ///<summary>
        ///Gets the unsigned int value of an argument
        ///</summary>
        public bool SortForm(string nameInstance, out uint handlerHandle)
        {
            string cellValue;
            if(CloseDirectory(nameInstance, out cellValue))
            {
                try
                {
                    // A negative value such as "-1" throws OverflowException here, not
                    // FormatException.
                    handlerHandle = Convert.ToUInt32(cellValue);
                    return true;
                }
                catch(FormatException ex)
                {
                    throw new ApplicationException(
                        string.Format(
                            "Value recovered for '{0}' is not a valid 32bit unsigned integer", 
                            nameInstance), 
                        ex);
                }
                catch(OverflowException ex)
                {
                    throw new ApplicationException(
                        string.Format(
                            "Value recovered for '{0}' is out of range of 32bit unsigned integer",
                            nameInstance), 
                        ex);
                }
            }
            else 
            {
                handlerHandle = 0;
                return false;
            }
        }

        ///<summary>
        ///Gets the unsigned byte value of an argument
        ///</summary>
        public bool SelectForm(string nameInstance, out byte handlerHandle)
        {
            string cellValue;
            if(CloseDirectory(nameInstance, out cellValue))
            {
                try
                {
                    // Only "0" through "255" succeed; for example, "256" raises OverflowException.
                    handlerHandle = Convert.ToByte(cellValue);
                    return true;
                }
                catch(FormatException ex)
                {
                    throw new ApplicationException(string.Format(
                        "Value recovered for '{0}' is not a valid 8bit unsigned integer", nameInstance), ex);
                }
                catch(OverflowException ex)
                {
                    throw new ApplicationException(string.Format(
                        "Value recovered for '{0}' is out of range of 8bit unsigned integer", nameInstance), ex);
                }
            }
            else 
            {
                handlerHandle = 0;
                return false;
            }
        }

        ///<summary>
        ///Gets the bool value of an argument
        ///</summary>
        public bool ViewFunction(string nameInstance, out bool handlerHandle)
        {
            String cellValue;
            if(CloseDirectory(nameInstance, out cellValue))
            {
                // The comparison is exact, so "True" or "TRUE" fall through to the exception
                // rather than counting as true.
                if(cellValue == "T" || cellValue == "t" || cellValue == "true")
                {
                    handlerHandle = true;
                    return true;
                }
                else if(cellValue == "F" || cellValue == "f" || cellValue == "false")
                {
                    handlerHandle = false;
                    return true;
                }
                else 
                    throw new ApplicationException("Expected a Boolen value: t, f, true, false, that sort of thing");

            }
            // Reached only when the key is absent; a present but unrecognised value has already
            // thrown.
            handlerHandle = false;
            return false;
        }

        ///<summary>
        /// Splits a command string into tokens at the separator character.
        /// Anything in single or double quotes is kept as one token.
        ///</summary>
        internal static IEnumerable<string> RemoveView(string nameInstance, char handlerHandle)
        {
            // Traced on `a "b c" d` with ' ': the output is "a", then "b c", then "d". An opening
            // quote does not flush text already gathered, so `x"y z"` yields "xy z". A closed
            // quote is yielded untrimmed, even when empty.
            StringBuilder color = new StringBuilder();
            var keywordsID = false;
            var previousPropStore = '\0';
            for (int fontAvailable = 0; fontAvailable < nameInstance.Length; ++fontAvailable)
            {
                char queryMap = nameInstance[fontAvailable];
                // Inside quotes, the other quote character is ordinary text, so `"it's"` keeps its
                // apostrophe.
                if ((queryMap == '"' || queryMap == '\'') && (!keywordsID || previousPropStore == queryMap))
                {
                    if(keywordsID)
                    {
                        yield return color.ToString();
                        color.Clear();   // re-use the builder
                        keywordsID = false;
                    }
                    else
                    {
                        keywordsID = true; 
                        previousPropStore = queryMap;
                    }
                    continue;
                }

                if (queryMap == handlerHandle)
                {
                    // A separator inside quotes stays part of the token instead of ending it.
                    if(keywordsID)
                        color.Append(queryMap);
                    else { 
                        if(color.Length > 0)
                        {
                            // Trimming drops the spaces left around switch names when the
                            // separator is '-', and the length check skips runs of adjacent
                            // separators.
                            var token = color.ToString().Trim();
                            color.Clear();   // re-use the builder
                            if(token.Length > 0)
                                yield return token;
                        }
                    }
                    continue;
                }
                color.Append(queryMap);
            }
            // An unclosed quote ends up here, so the rest of the string becomes the last token.
            if(color.Length > 0)
                yield return color.ToString().Trim();
        }

        /// <summary>
        /// Returns the index of the space before the first dash found outside quotes, or -1 if
        /// there is none. For `copy "a -b" -f`, the quoted " -b" is skipped and the space before
        /// "-f" is returned.
        /// </summary>
        private static int FindUnquotedSwitch(string text)
        {
            var quoted = false;
            var quoteChar = '\0';
            for (int i = 0; i < text.Length; ++i)
            {
                char c = text[i];
                if ((c == '"' || c == '\'') && (!quoted || quoteChar == c))
                {
                    // The same quote character both opens and closes a run, so a single toggle
                    // tracks both cases.
                    quoted = !quoted;
                    quoteChar = c;
                    continue;
                }
                if (!quoted && c == ' ' && i + 1 < text.Length && text[i + 1] == '-')
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Traced on "copy src dst -f -o out": the tokens become "copy", "src" and "dst", and the
        /// switches become "f" and "o out". Each switch entry therefore holds its name followed by
        /// any value.
        /// </summary>
        void BatchBuildNetwork(string nameInstance)
        {
            var tokens = new List<string>();
            var switches = new List<string>();

            // Switches begin at a leading dash or at the first unquoted " -"; a dash inside a word such as
            // "a-b" does not start them.
            int switchStart = (nameInstance.Length > 0 && nameInstance[0] == '-') ? 0 : FindUnquotedSwitch(nameInstance);
            if (switchStart == -1)
            {
                // With no switch section, the whole line is positional tokens.
                tokens = RemoveView(nameInstance, ' ').ToList();
            }
            else
            {
                var switchText = nameInstance.Substring(switchStart).Trim();
                switches = RemoveView(switchText, '-').ToList();
                // When the line starts with a dash, everything is switch text and the token list
                // stays empty.
                if (switchStart != 0)
                {
                    var tokenText = nameInstance.Substring(0, switchStart).Trim();
                    tokens = RemoveView(tokenText, ' ').ToList();
                }
            }

            //if any interps fail, flag error
            if (this.nameInstance.Any(interp => !interp.ExitContext(tokens, switches, handlerHandle)))
            {
                // Any stops at the first interpreter that returns false, so later interpreters
                // never run and Valid stays false.
                return;
            }
            // Whatever is still in either list after all interpreters have run is reported to the
            // console and otherwise ignored.
            tokens.ForEach(token => Console.WriteLine("Ignoring token \"{0}\"", token));
            switches.ForEach(switchText => Console.WriteLine("Ignoring switch(es) \"{0}\"", switchText));
            Valid = true;
        }

    /// <summary>
    /// This class only reads this dictionary; it is handed to each interpreter during parsing, and
    /// the getters read whatever ends up in it.
    /// </summary>
    private readonly Dictionary<string,string> handlerHandle = new Dictionary<string,string>();

        public ProjectConverter(String nameInstance, params ToolbarStream[] handlerHandle)
        {
            // The interpreters must be stored before parsing, because BatchBuildNetwork iterates
            // them.
            this.nameInstance = handlerHandle;
            BatchBuildNetwork(nameInstance);
        }
        public ProjectConverter(params ToolbarStream[] nameInstance)
        {
            this.nameInstance = nameInstance;
            // When RemoveDirectory returns true, an empty string is parsed. Both lists are then
            // empty, but the interpreters still run and decide Valid.
            BatchBuildNetwork(Singleton<PageLoader>.Instance.RemoveDirectory() ? "" : Singleton<PageLoader>.Instance.EnableRegistry().Trim());
        }

    }
}
