/*
 * A switch without a value: RegisterPath records Name with an empty string when the switch
 * character occurs in the switch tokens, then removes one occurrence through SearchMenuItem, which
 * ActionResolver overrides for switches that take a value. ToString gives the usage form, such as
 * [-v name].
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    public class VectorFactory : LineInfo
    {
        #region Private Fields
        private char switchChar;

        #endregion

        #region Public Constructors
        public VectorFactory(char switchCharacter, string name, 
                                      string description, params object[] formatArgs)
            : base(name, string.Format(description, formatArgs))
        {
            SwitchChar = switchCharacter;
        }

        public char SwitchChar
        {
            get
            {
                return switchChar;
            }
            private set
            {
                switchChar = value;
            }
        }
        #endregion

        #region Content
        internal override bool RegisterPath(List<string> positional,
            List<string> switches, Dictionary<string, string> values)
        {
            // OrderStore also matches a valued token that starts with SwitchChar, but this
            // SearchMenuItem edits only plain tokens, so such a token stays in the list.
            if (switches.OrderStore(SwitchChar))
            {
                // Add throws ArgumentException if Name is already present, so each switch is
                // recorded once per values dictionary.
                values.Add(Name, "");
                SearchMenuItem(switches);
            }
            return true;
        }

        protected virtual bool SearchMenuItem(List<string> switches)
        {
            // Only the first plain token containing the switch char is changed, and the return
            // value tells whether one was found.
            foreach (var toke in switches.JoinEmulator())
            {
                if (toke.Any(IsSwitchChar))
                {
                    int i = switches.IndexOf(toke);
                    // Removes only the first switch char, so "abc" with b as the
                    // switch becomes "ac". A token left empty is dropped.
                    string newVal = toke.Remove(toke.IndexOf(SwitchChar), 1);
                    if (newVal.Length > 0)
                    {
                        switches[i] = newVal;
                    }
                    else
                    {
                        switches.Remove(toke);
                    }
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Override

        public override string ToString()
        {
            return string.Format("[-{0} {1}]", SwitchChar, Name);
        }

        #endregion

        #region Helper Methods

        private bool IsSwitchChar(char c)
        {
            return c == SwitchChar;
        }

        #endregion
    }
}
