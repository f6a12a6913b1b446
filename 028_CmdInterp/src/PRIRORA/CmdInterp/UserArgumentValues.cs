using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// This object encapsulates a collection of arguments/argument values
    /// that a user has supplied on the command line as part of a command.
    /// The argument definitions supply the basis for which command line
    /// inputs are correct and which (if any) are missing.
    /// </summary>
    public class UserArgumentValues {
        readonly Argument[] m_argDefs;

        readonly Dictionary<string, string> m_userInput = new Dictionary<string, string>();

        /// <summary>
        /// Initializer that allows for separation of side effect free initialization from user interaction.
        /// </summary>
        /// <param name="userInput">All user input knows to be user generated, not due to default values (should not contain command token).</param>
        /// <param name="argumentDefs">Argument definitions (definitions include name, optionality, default values, and flags).</param>
        public UserArgumentValues(string userInput, params Argument[] argumentDefs) {
            PriroraAssert.Assert(
                argumentDefs != null &&
                argumentDefs.ForAll( def => def != null),
                "UserArgumentValues: argumentDefs should not be or contain null!"
            );

            m_argDefs = argumentDefs;

            // Parsing runs inside the constructor, so Valid and the stored values are final once
            // construction returns.
            ParseUserInput(userInput);
        }

        /// <summary>
        /// Initializer that parses the default command line arguments that a user has entered.
        /// </summary>
        /// <param name="argumentDefs">Argument definitions (definitions include name, optionality, default values, and flags).</param>
        public UserArgumentValues(params Argument[] argumentDefs)
            : this(Interp.Instance.EndOfLine() ? "" : Interp.Instance.RestOfLine().Trim(), argumentDefs) {
        }

        /// <summary>
        /// Determines if the user input matches the argument definitions this
        /// object was initiailized with.
        /// </summary>
        public bool Valid { get; private set; }

        public int SuppliedCount { get { return m_userInput.Count; } }

        public bool ArgumentIsPresent(string argName) {
            PriroraAssert.Assert(
                argName != null && !argName.ForAll(c => char.IsWhiteSpace(c)),
                "UserArgumentValues.ArgumentIsPresent: argName should not be null or contain white space."
            );

            return m_userInput.ContainsKey(argName);
        }

        public bool GetValueForArgument(string argName, out string argValue) {
            PriroraAssert.Assert(
                argName != null && !argName.ForAll(c => char.IsWhiteSpace(c)),
                "UserArgumentValues:GetValueForArgument: argName should not be or contain null!"
            );

            //If the user input is not valid, we cannot offer any output because the user input
            //is not categorized according to the argument definitions.
            if(!Valid) {
                // Throwing rather than returning false keeps a failed parse distinct from an
                // optional argument that was simply not supplied.
                throw new InterpArgumentException("User argument values are invalid");
            }

            // Lookup is by exact key as the argument definitions stored it; on a miss argValue is
            // null and the result is false.
            return m_userInput.TryGetValue(argName, out argValue);
        }

        public bool GetEnumValueForArgument<TEnum>(string argName, out TEnum enumVal) {
            PriroraAssert.Assert(
                typeof(TEnum).IsEnum,
                "UserArgumentValues.GetEnumValueForArgument<TEnum>: This only works with Enums."
            );
            PriroraAssert.Assert(
                argName != null && !argName.ForAll(c => char.IsWhiteSpace(c)),
                "UserArgumentValues.GetEnumValueForArgument<TEnum>: argName must not be null or contain white space."
            );

            string enumStr;
            if(!GetValueForArgument(argName, out enumStr)) {
                enumVal = default(TEnum);
                return false;
            }

            try {
                // Parsing ignores case, and a numeric string such as "5" is accepted even when no
                // member has that value.
                enumVal = (TEnum)Enum.Parse(typeof(TEnum), enumStr, true);
            }
            catch(ArgumentException e) {
                throw new InterpArgumentException(string.Format("Value recovered for '{0}' is not a valid {1}", argName, typeof(TEnum)), e);
            }
            catch(OverflowException x) {
                throw new InterpArgumentException($"Value recovered for '{argName}' is out of range", x);
            }
            return true;
        }

        public bool GetDoubleValueForArgument(string argName, out double doubleVal) {
            PriroraAssert.Assert(
                argName != null && !argName.ForAll(c => char.IsWhiteSpace(c)),
                "UerArgumentValues.GetDoubleValueForArgument: argName must not be null or contain white space."
            );

            string doubleStr;
            if(!GetValueForArgument(argName, out doubleStr)) {
                doubleVal = 0.0;
                return false;
            }

            try {
                // CurrentCulture means the decimal separator follows the machine's locale, so
                // "1,5" and "1.5" can parse differently on different hosts.
                doubleVal = Convert.ToDouble(doubleStr, CultureInfo.CurrentCulture);
            }
            catch(FormatException e) {
                throw new InterpArgumentException($"Value recovered for '{argName}' is not a valid double", e);
            }
            catch(OverflowException x) {
                throw new InterpArgumentException($"Value recovered for '{argName}' is out of range", x);
            }
            return true;
        }

        public bool GetInt32ValueForArgument(string argName, out int integerVal) {
            PriroraAssert.Assert(
                argName != null && !argName.ForAll(c => char.IsWhiteSpace(c)),
                "UserArgumentValues.GetInt32ValueForArgument: argName must not be null or contain white space."
            );

            string int32Str;
            if(!GetValueForArgument(argName, out int32Str)) {
                integerVal = 0;
                return false;
            }

            try {
                // Convert.ToInt32 returns 0 for a null string instead of throwing, so a stored
                // null value reads as zero.
                integerVal = Convert.ToInt32(int32Str, CultureInfo.CurrentCulture);
            }
            catch(FormatException e) {
                throw new InterpArgumentException($"Value recovered for '{argName}' is not a valid 32bit integer", e);
            }
            catch(OverflowException x) {
                throw new InterpArgumentException($"Value recovered for '{argName}' is out of range of 32bit integer", x);
            }
            return true;
        }

        public bool GetUInt32ValueForArgument(string argName, out uint integerVal) {
            PriroraAssert.Assert(
                argName != null && !argName.ForAll(char.IsWhiteSpace),
                "UserArgumentValues.GetUInt32ValueForArgument: argName must not be null or contain white space."
            );

            string uint32Str;
            if(!GetValueForArgument(argName, out uint32Str)) {
                integerVal = 0;
                return false;
            }

            try {
                integerVal = Convert.ToUInt32(uint32Str, CultureInfo.CurrentCulture);
            }
            catch(FormatException e) {
                throw new InterpArgumentException($"Value recovered for '{argName}' is not a valid 32bit unsigned integer", e);
            }
            catch(OverflowException x) {
                throw new InterpArgumentException($"Value recovered for '{argName}' is out of range of 32bit unsigned integer", x);
            }
            return true;
        }

        public bool GetUshortValueForArgument(string argName, out ushort ushortVal) {
            PriroraAssert.Assert(
                argName != null && !argName.ForAll(char.IsWhiteSpace),
                "UserArgumentValues.GetUshortValueForArgument: argName must not be null or contain white space."
            );
            string ushortStr;
            if(!GetValueForArgument(argName, out ushortStr)) {
                ushortVal = 0;
                return false;
            }

            try {
                ushortVal = Convert.ToUInt16(ushortStr, CultureInfo.CurrentCulture);
            }
            catch(FormatException e) {
                throw new InterpArgumentException($"Value recovered for '{argName}' is not a valid 16bit unsigned short", e);
            }
            catch(OverflowException x) {
                throw new InterpArgumentException($"Value recovered for '{argName}' is out of range of 16bit unsigned short", x);
            }
            return true;
        }

        public bool GetDecimalByteValueForArgument(string argName, out byte byteVal) {
            PriroraAssert.Assert(
                argName != null && !argName.ForAll(c => char.IsWhiteSpace(c)),
                "UserArgumentValues.GetDecimalByteValueForArgument: argName must not be null or contain white space."
            );

            string byteStr;
            if(!GetValueForArgument(argName, out byteStr)) {
                byteVal = 0;
                return false;
            }

            try {
                byteVal = Convert.ToByte(byteStr, CultureInfo.CurrentCulture);
            }
            catch(FormatException e) {
                throw new InterpArgumentException($"Value recovered for '{argName}' is not a valid 8bit unsigned integer", e);
            }
            catch(OverflowException x) {
                throw new InterpArgumentException($"Value recovered for '{argName}' is out of range of 8bit unsigned integer", x);
            }
            return true;
        }
        
        public bool GetBoolValueForArgument(string argName, out bool boolVal) {
            PriroraAssert.Assert(
                argName != null && !argName.ForAll(c => char.IsWhiteSpace(c)),
                "UserArgumentValues.GetBoolValueForArgument: argName must not be null or contain white space."
            );
 
            string boolStr;
            if(!GetValueForArgument(argName, out boolStr)) {
                boolVal = false;
                return false;
            }

            // Matching is ordinal and case-sensitive: "TRUE" or "True" falls through to the
            // exception below.
            if(string.Equals(boolStr, "T", StringComparison.Ordinal) ||
               string.Equals(boolStr, "t", StringComparison.Ordinal) ||
               string.Equals(boolStr, "true", StringComparison.Ordinal)) {
                boolVal = true;
                return true;
            }

            if(string.Equals(boolStr, "F", StringComparison.Ordinal) ||
               string.Equals(boolStr, "f", StringComparison.Ordinal) ||
               string.Equals(boolStr, "false", StringComparison.Ordinal)) {
                boolVal = false;
                return true;
            }

            // Reached only when a value is present but is none of the six accepted spellings; an
            // absent argument returns false above instead.
            throw new InterpArgumentException("Expected a Boolean value: t, f, true, false, that sort of thing");
        }

        /// <returns>An enumerable that will iterate over argument values within the input string and return them in order.</returns>
        internal static IEnumerable<string> SplitInputArgumentValues(string str, char argSeparator) {
            //Allow the user to enclose argument values in either single quotes or dobule quotes
            //when the need to use quotes to include white space in argment values is needed.
            const string openingQuoteChars = "\'\"";

            var argBuilder = new StringBuilder();
            bool inQuote = false;
            char enclosingQuoteChar = '\0';//A bogus initial value of the opening quote.
            var inputString = str;//This allows us to assert that str itself is not written to in this method
            for(int i = 0; i < inputString.Length; i++) {
                char c = inputString[i];
                // A quote character starts a quoted value only outside quotes, and ends it only
                // when it matches the quote that opened it.
                if(openingQuoteChars.Contains(c) && (!inQuote || enclosingQuoteChar == c)) {
                    if(inQuote) {//The closing quote ends the quoted value
                        // Quoted values are yielded untrimmed and even when empty, so "" gives one
                        // empty argument and spaces inside quotes survive.
                        yield return argBuilder.ToString();
                        argBuilder.Clear();
                        inQuote = false;
                    }
                    else {
                        inQuote = true;
                        enclosingQuoteChar = c;
                    }
                    continue;
                }

                // Runs of separators outside quotes produce no empty values because only a
                // non-empty builder is yielded.
                if(c == argSeparator) {
                    if(inQuote) {
                        argBuilder.Append(c);
                        continue;
                    }

                    //We ignore unnecesary separators in general by assuming that when we encounter
                    //a separator character that we are at the end of a value.
                    if(argBuilder.Length > 0) {
                        var value = argBuilder.ToString().Trim();
                        argBuilder.Clear();
                        if(value.Length > 0) {
                            yield return value;
                        }
                    }
                }
                else {
                    argBuilder.Append(c);
                }
            }

            inputString = null;

            // An unterminated quote is not an error: the text after the opening quote is yielded
            // as the last value.
            if(argBuilder.Length > 0) {
                yield return argBuilder.ToString().Trim();
            }
        }

        /// <returns>The index of the first occurrence of value outside quotes, or -1.</returns>
        static int IndexOfUnquoted(string str, string value) {
            bool inQuote = false;
            char enclosingQuoteChar = '\0';
            for(int i = 0; i < str.Length; i++) {
                char c = str[i];
                if((c == '\'' || c == '"') && (!inQuote || enclosingQuoteChar == c)) {
                    inQuote = !inQuote;
                    enclosingQuoteChar = c;
                }
                else if(!inQuote && string.CompareOrdinal(str, i, value, 0, value.Length) == 0) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Everything before the first unquoted " -" becomes space-separated arguments; everything from it
        /// on becomes hyphen-separated switch groups. Example: "a b -x 1 -y" gives arguments
        /// "a","b" and switches "x 1","y".
        /// </summary>
        void ParseUserInput(string userInput) {
            var arguments = new List<string>();
            var switches = new List<string>();
            //We look for space followd by a hyphen because hyphens
            //can appear in a DSP alias (for example), but a space followed
            //by a hyphen denotes the start of a swicth group.
            const string switchGroupSearchPfx = " -";
            //If the string starts with a hyphen we need to have a special check.
            int i = userInput.Length > 0 && userInput[0] == '-' ? 0 : IndexOfUnquoted(userInput, switchGroupSearchPfx);
            if(i == -1) {
                //We can save some time here if there are no swiches
                arguments = SplitInputArgumentValues(userInput, ' ').ToList();
            }
            else {
                // Splitting on '-' means a hyphen inside an unquoted switch value, such as a
                // negative number, starts a new switch group.
                var switchesString = userInput.Substring(i).Trim();
                switches = SplitInputArgumentValues(switchesString, '-').ToList();
                if(i != 0) {//Because if we started the string with a hyphen, there are no arguments
                    var argumentsString = userInput.Substring(0, i).Trim();
                    arguments = SplitInputArgumentValues(argumentsString, ' ').ToList();
                }
            }

            // Any() stops at the first definition that fails, so later definitions never see the
            // lists and Valid stays false. Tokens still left in either list after every definition
            // succeeds are reported as ignored.
            if(!m_argDefs.Any(arg => !arg.ExtractArgumentValue(arguments, switches, m_userInput))) {
                arguments.ForEach(arg => Console.WriteLine("Ignoring token \"{0}\"", arg));
                switches.ForEach(arg => Console.WriteLine("Ignoring switch(es) \"{0}\"", arg));
                Valid = true;
            }
        }
    }
}
