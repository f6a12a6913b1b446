/*
 * Parses one line of text from the DeploymentFactory singleton at construction: words before the
 * first unquoted " -" become plain tokens, and the rest becomes switch tokens split on '-'. Each
 * registered switch in turn gets both lists and a shared name-to-value dictionary, claims what it
 * recognizes and removes it. Parsing is valid only if every switch returns true; leftovers are
 * then printed as ignored. The typed getters all read through UncheckDomain, which throws while
 * Valid is false, and convert the stored string or throw ApplicationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp {
    public class CommandTree {
        /// <summary>
        /// Switches are called in this array's order, so an earlier switch claims a shared token
        /// first.
        /// </summary>
        private readonly XmlFileHelper[] switches;
        /// <summary>
        /// Filled by the switches during parsing and keyed by switch name; a flag switch stores an
        /// empty string.
        /// </summary>
        private readonly Dictionary<string, string> values = new Dictionary<string, string> ( );
        private bool valid;

        public CommandTree ( params XmlFileHelper[] switches ) {
            this.switches = switches;
            // Parsing runs in the constructor, so values and Valid are fixed once construction
            // returns.
            ParseCommandLine ( );
        }
        public bool Valid {
            get {
                return valid;
            }
            private set {
                valid = value;
            }
        }

        /// <summary>
        /// Counts the names stored, without checking Valid, so it also counts switches found before
        /// a failed parse stopped.
        /// </summary>
        public int AllocateEmulator {
            get {
                return values.Count;
            }
        }
        /// <summary>
        /// Unlike UncheckDomain, this does not check Valid.
        /// </summary>
        public bool CleanForm ( string name ) {
            return values.ContainsKey ( name );
        }
        public bool UncheckDomain ( string name, out string value ) {
            if ( !Valid ) {
                throw new ApplicationException ( "User argument values are invalid" );
            }
            return values.TryGetValue ( name, out value );
        }
        public bool DisconnectPlugin < T > (string name, out T value) {
            string text;
            if (UncheckDomain(name, out text)) {
                try {
                    // Case-insensitive, so a value "fast" matches an enum member Fast; Enum.Parse
                    // also accepts numeric text.
                    value = (T) Enum.Parse(typeof (T), text, true);
                    return true;
                }
                catch (ArgumentException ex) {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid {1}", name,
                                                                 typeof (T)), ex);
                }
                catch (OverflowException ex) {
                    throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range", name),
                                                   ex);
                }
            }
            value = default (T);
            return false;
        }
        public bool RebuildStream ( string name, out double value ) {
            string text;
            if ( UncheckDomain ( name, out text ) ) {
                try {
                    value = Convert.ToDouble ( text );
                    return true;
                }
                catch ( FormatException ex ) {
                    throw new ApplicationException ( string.Format ( "Value recovered for '{0}' is not a valid double", name ), ex );
                }
                catch ( OverflowException ex ) {
                    throw new ApplicationException ( string.Format ( "Value recovered for '{0}' is out of range", name ), ex );
                }
            }
            value = 0;
            return false;
        }
        public bool ViewOptions ( string name, out int value ) {
            string text;
            if ( UncheckDomain ( name, out text ) ) {
                try {
                    // The empty string stored for a flag switch fails here, so a flag read as an
                    // int throws instead of returning false.
                    value = Convert.ToInt32 ( text );
                    return true;
                }
                catch ( FormatException ex ) {
                    throw new ApplicationException ( string.Format ( "Value recovered for '{0}' is not a valid 32bit integer", name ), ex );
                }
                catch ( OverflowException ex ) {
                    throw new ApplicationException ( string.Format ( "Value recovered for '{0}' is out of range of 32bit integer", name ), ex );
                }
            }
            value = 0;
            return false;
        }
        public bool UncheckActivity ( string name, out bool value ) {
            string text;
            if ( UncheckDomain ( name, out text ) ) {
                // Only these six spellings count; "True" or "yes" throws rather than returning
                // false.
                if ( text == "T" || text == "t" || text == "true" ) {
                    value = true;
                    return true;
                }
                if ( text == "F" || text == "f" || text == "false" ) {
                    value = false;
                    return true;
                }
                throw new ApplicationException ( "Expected a Boolen value: t, f, true, false, that sort of thing" );
            }
            value = false;
            return false;
        }
        /// <summary>
        /// Splits on separator but keeps single-quoted runs whole: "a 'b c' d" on ' ' gives "a", "b
        /// c", "d". Repeated separators yield no empty pieces, but a closing quote always yields,
        /// so '' gives an empty string, and text just before an opening quote joins the quoted run.
        /// </summary>
        internal static IEnumerable<string> DeployAddin ( string text, char separator ) {
            var stringBuilder = new StringBuilder ( );
            var quoted = false;
            foreach ( var c in text ) {
                if ( c == '\'' ) {
                    if ( quoted ) {
                        yield return stringBuilder.ToString ( );
                        stringBuilder.Clear ( );
                        quoted = false;
                    }
                    else {
                        quoted = true;
                    }
                }
                else if ( c == separator ) {
                    if ( quoted ) {
                        stringBuilder.Append ( c );
                    }
                    else if ( stringBuilder.Length > 0 ) {
                        yield return stringBuilder.ToString ( );
                        stringBuilder.Clear ( );
                    }
                }
                else {
                    stringBuilder.Append ( c );
                }
            }
            if ( stringBuilder.Length > 0 ) {
                yield return stringBuilder.ToString ( );
            }
        }
        /// <summary>
        /// Returns the index of the space in the first unquoted " -", or -1 if there is none; for
        /// "in.txt -v" it returns 6. One single quote opens a quoted run and the next one closes
        /// it.
        /// </summary>
        private static int FindSwitchStart ( string text ) {
            var quote = '\0';
            for ( var i = 0; i < text.Length; i++ ) {
                if ( quote == '\0' && text[i] == '\'' ) quote = text[i];
                else if ( text[i] == quote ) quote = '\0';
                else if ( quote == '\0' && text[i] == ' ' && i + 1 < text.Length && text[i + 1] == '-' ) return i;
            }
            return -1;
        }

        private void ParseCommandLine ( ) {
            // When ViewXmlFile returns true the input is empty, so every switch sees two empty
            // lists.
            var input = Singleton<DeploymentFactory>.Instance.ViewXmlFile ( )
                            ? ""
                            : Singleton<DeploymentFactory>.Instance.BuildConnection ( ).Trim ( );
            var tokens = new List<string> ( );
            var switchTokens = new List<string> ( );
            // Switches begin at a leading dash or at the first unquoted " -"; everything before is plain
            // words and everything after is split on '-', so a dash inside a later word also
            // starts a switch unless quoted.
            int switchStart = (input.Length > 0) && (input[0] == '-') ? 0 : FindSwitchStart ( input );
            if ( switchStart == -1 ) {
                tokens = DeployAddin ( input, ' ' ).ToList ( );
            }
            else {
                string switchText = input.Substring ( switchStart ).Trim ( );
                // For "in.txt -o out.txt -ab" this gives the switch tokens "o out.txt " and "ab",
                // and "in.txt" stays a plain token.
                switchTokens = DeployAddin ( switchText, '-' ).ToList ( );
                // A line that starts with a dash has no plain words, so tokens stays empty.
                if ( switchStart != 0 ) {
                    tokens = DeployAddin ( input.Substring ( 0, switchStart ).Trim ( ), ' ' ).ToList ( );
                }
            }
            // Any stops at the first switch that returns false, so later switches never run, Valid
            // stays false and no leftovers are reported.
            if ( switches.Any ( s => !s.NavigateWindow ( tokens, switchTokens, values ) ) ) {
                return;
            }
            // Plain tokens are never removed by the switch classes shown, so they are always
            // printed here; leftovers are only reported and do not make the parse invalid.
            tokens.ForEach ( ReportIgnoredToken );
            switchTokens.ForEach ( ReportIgnoredSwitch );
            Valid = true;
        }
        private static void ReportIgnoredToken ( string token ) {
            Console.WriteLine ( "Ignoring token \"{0}\"", token );
        }
        private static void ReportIgnoredSwitch ( string switchToken ) {
            Console.WriteLine ( "Ignoring switch(es) \"{0}\"", switchToken );
        }
    }
}
