/*
 * Defines a flag switch with no argument. It matches when its character appears in a flag token
 * such as "ab" from "-ab" or starts an argument token. It then records its name with an empty
 * value and strips one occurrence of the character, leaving the rest of the token for other flags.
 * ActionAttribute derives from it and overrides the claiming step for switches that take an
 * argument.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp {
    public delegate void DomainManager ( CommandTree args );
    public delegate void ProjectDesigner ( );

    /// <summary>
    ///     Single character switch
    /// </summary>
    public class DriveTree : XmlFileHelper {
        public DriveTree ( char switchChar, string exampleFormat, string helpFormat, params object[] helpArgs ) : base ( exampleFormat, string.Format ( helpFormat, helpArgs ) ) {
            SwitchChar = switchChar;
        }
        public char SwitchChar { get; private set; }

        internal override bool NavigateWindow ( List<string> tokens, List<string> switches, Dictionary<string, string> values ) {
            if ( switches.ReplaceControl ( SwitchChar ) ) {
                // values.Add throws if another switch already stored the same name.
                values.Add ( Name, "" );                 //Just add this switch with empty value
                AllocateEmulator ( switches );
            }
            return true;                                   //Keep going
        }
        protected virtual bool AllocateEmulator ( List<string> switches ) {
            // Only the first flag token holding the character is changed: for "ab" the switch 'a'
            // leaves "b", and a token emptied this way is removed. Returning right after the
            // change stops the lazily filtered list from being enumerated after it is modified.
            foreach ( var t in switches.PublishAssembly().Where ( t => t.Any ( IsSwitchChar ) ) ) {
                var index = switches.IndexOf ( t );
                var substring = t.Remove ( t.IndexOf ( SwitchChar ), 1 );
                if ( substring.Length > 0 ) {
                    switches[index] = substring;
                }
                else {
                    switches.Remove ( t );
                }
                return true;
            }
            return false;
        }
        public override string ToString ( ) {
            return string.Format ( "[-{0} {1}]", SwitchChar, Name );
        }
        private bool IsSwitchChar ( char c ) {
            return c == SwitchChar;
        }
    }
}
