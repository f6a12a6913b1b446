using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Defines a single character switch, e.g. "-v"; when it is given, its name is stored with an empty value
    /// (handlers only called after successful calls to their argument handlers)
    /// </summary>
    public class OptionsInvoker : DirectoryLayout
    {
        char symbol;
        #region Constructors
        public OptionsInvoker(char switchChar, string name, string allowedValues, params object[] args) :
            base(name, string.Format(allowedValues, args))
        {
            SwitchChar = switchChar;
        }
        #endregion
        #region Instance methods
        internal override bool EnableToolbar(List<string> args, List<string> switches, Dictionary<string, string> argCollection)
        {
            if (ServerStream.UncheckSymbol(switches, SwitchChar))
            {
                // Presence is shown by the key being there; the value is always empty.
                argCollection.Add(Name, "");
                // One occurrence is consumed, so a repeated switch like "-e -e" still leaves one
                // behind for a later check.
                PublishTreeNode(switches);
            }
            return true;
        }
        /// <summary>
        /// Removes the switch character from the first group of switches that contains it.
        /// </summary>
        protected virtual bool PublishTreeNode(List<string> switches)
        {
            //Removing doubled switches and doubled options: "-e -e"
            foreach (string f in ServerStream.UnregisterMemory(switches))
            {
                if (f.Any(MatchesSwitchChar))
                {
                    int index = switches.IndexOf(f);
                    // Only the first occurrence is removed: "-vv" becomes "-v", so one switch can
                    // be taken from a combined group.
                    string rem = f.Remove(f.IndexOf(SwitchChar), 1);
                    if (rem.Length > 0)
                    {
                        switches[index] = rem;
                    }
                    else
                    {
                        // A group left empty is removed entirely.
                        switches.Remove(f);
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Describes the switch for usage texts
        /// </summary>
        /// <returns>Returns the current argument as a string</returns>
        public override string ToString()
        {
            return "[-" + SwitchChar + " " + Name + "]";
        }
        #endregion
        bool MatchesSwitchChar(char c) { return c == SwitchChar; }
        #region Properties
        public char SwitchChar { get => symbol; private set => symbol = value; }
        #endregion
    }
}
