/*
 * Reads a switch that carries a value. Such a switch is a switch entry whose first character is
 * the switch char and whose second is a space, with the value after that space.
 */
using System.Linq;
using System.Collections.Generic;


namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Defines an optional switch that is followed by a value, e.g. "-n value".
    /// </summary>
    public class ConditionAttribute : OptionsInvoker
    {
        #region Constructors
        public ConditionAttribute(char argSwitch, string name, string allowedValues, params object[] vs)
            : base(argSwitch, name, string.Format(allowedValues, vs))
        { }
        #endregion
        #region Instance methods
        internal override bool EnableToolbar(List<string> args, List<string> switches, Dictionary<string, string> argCollection)
        {
            // The value is taken from the first matching entry with its first two characters cut
            // and the rest trimmed, so "n  5" gives "5".
            if (ServerStream.EnableToolbar(switches, SwitchChar, out string argValue))
            {
                argCollection.Add(Name, argValue);
                PublishTreeNode(switches);
            }
            return true;
        }

        protected override bool PublishTreeNode(List<string> switches)
        {
            foreach (string str in ServerStream.RemoveToolbox(switches).Where(StartsWithSwitchChar))
            {
                switches.Remove(str);
                // The method returns right after removing the entry, so only one match is dropped
                // and the loop never continues over a list it has changed.
                return true;
            }
            return false;
        }

        bool StartsWithSwitchChar(string str)
        {
            return str[0] == SwitchChar;
        }
        #endregion
    }
}
