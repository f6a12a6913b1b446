/*
 * Handles a switch that takes an argument: "-o out.txt" reaches it as the switch token "o
 * out.txt", the text after the character and space is stored under the switch name, and that token
 * is removed so it is not reported as ignored.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp {
    /// <summary>
    ///     Switch with additional argument past teh switch char
    ///     "/Example argument"
    /// </summary>
    public class ActionAttribute : DriveTree {
        public ActionAttribute ( char switchChar, string exampleFormat, string helpFormat, params object[] helpArgs ) : base ( switchChar, exampleFormat, string.Format ( helpFormat, helpArgs ) ) { }
        internal override bool NavigateWindow ( List<string> tokens, List<string> switches, Dictionary<string, string> values ) {
            string value;
            // If the switch is given twice, only the first argument token is read and removed; the
            // second stays behind and is reported as ignored.
            if ( switches.AllocateEmulator ( SwitchChar, out value ) ) {
                values.Add ( Name, value );
                AllocateEmulator(switches);                   //Remove the switch
            }
            return true;    //Always keep going
        }
        protected override bool AllocateEmulator ( List<string> switches ) {
            // Returning right after Remove ends the enumeration, so the lazily filtered list is
            // never enumerated after it changes.
            foreach ( var t in switches.NavigateWindow ().Where ( StartsWithSwitchChar ) ) {
                switches.Remove ( t );
                return true;
            }
            return false;
        }
        private bool StartsWithSwitchChar ( string token ) {
            return token[0] == SwitchChar;
        }
    }
}
