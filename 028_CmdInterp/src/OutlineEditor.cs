/*
 * Handles a single-character flag: when a parsed switch carries the character, the flag's name is
 * stored with an empty value and one occurrence is removed from the first bare switch token, so
 * grouped flags are consumed letter by letter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    public class OutlineEditor : RegistryProvider
    {
        private char switchChar;

        /// <summary>
        /// Braces in idInstance are placeholders filled from userDataAvailable to form the name.
        /// </summary>
        public OutlineEditor(char childHandler, string sessionPosition, string idInstance, params object[] userDataAvailable) : base(sessionPosition, string.Format(idInstance, userDataAvailable))
        {
            SwitchChar = childHandler;
        }

        public char SwitchChar
        {
            get { return switchChar; }

            private set { switchChar = value; }
        }

        internal override bool SearchServer(List<string> tokens, List<string> switches, Dictionary<string, string> values)
        {
            if (switches.OrderDisk(SwitchChar))
            {
                // Dictionary.Add throws if Name is already a key.
                values.Add(Name, "");
                RebuildStore(switches);
            }
            return true;
        }

        protected virtual bool RebuildStore(List<string> switches)
        {
            foreach (string token in switches.DetachMenu())
            {
                if (token.Any(IsSwitchChar))
                {
                    //--- At this point we know, for sure, the switch character is present
                    int index = switches.IndexOf(token);
                    // Example: with 'b', the token "abc" becomes "ac", while a lone "b" is
                    // removed.
                    string remainder = token.Remove(token.IndexOf(SwitchChar), 1);
                    if (remainder.Length > 0)
                        switches[index] = remainder;
                    else
                        switches.Remove(token);
                    // Returning at once keeps the lazy enumeration from resuming over the edited
                    // list.
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return string.Format("[-{0} {1}]", SwitchChar, Name);
        }
        private bool IsSwitchChar(char c)
        {
            return c == SwitchChar;
        }
    }
}
