/*
 * Reads an optional positional argument by taking the first remaining positional value, if there
 * is one, and storing it under this argument's name.
 */
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Defines an optional argument (handlers only called after successful calls to their argument handlers)
    /// </summary>
    public class Activity : DirectoryLayout
    {
        #region Constructors
        public Activity(string name, string allowedValues, params object[] format)
            : base(name, string.Format(allowedValues, format))
        { }
        #endregion
        internal override bool EnableToolbar(List<string> args, List<string> switches, Dictionary<string, string> argCollection)
        {
            if (args.Count > 0)
            {
                string argValue = args[0];
                argCollection.Add(Name, argValue);

                // Removing that value lets the next argument handler read the value after it.
                args.Remove(argValue);
            }
            // Returns true even when no value is left, so a missing optional argument never fails
            // the parse.
            return true;
        }

        public override string ToString()
        {
            return string.Format("[{0}]", Name);
        }
    }
}
