using System;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Defines a mandatory argument (handlers only called after successful calls to their argument handlers)
    /// </summary>
    public class PackageInvoker : DirectoryLayout
    {
        #region Constructors
        public PackageInvoker(string name, string allowedValues, params object[] format) : 
            base(name, string.Format(allowedValues, format)) { }
        #endregion
        #region Instance methods

        internal override bool EnableToolbar(List<string> args, List<string> switches, Dictionary<string, string> argCollection)
        {
            // Returning false reports a usage error when a mandatory argument has no value.
            if (args.Count == 0) // if there aren't any left
            {
                Console.WriteLine(" Usage error: no value provided for mandatory argument '" + Name + "'");
                return false;
            }
            string argValue = args[0];
            // Dictionary.Add throws if the name is already present, so names must be unique within
            // a command.
            argCollection.Add(Name, argValue);
            // Values are taken from the front, so mandatory and optional arguments are filled in
            // declaration order.
            args.Remove(argValue);
            
            return true;
        }
        /// <summary>
        /// Describes the argument for usage texts
        /// </summary>
        /// <returns>Returns the current argument as a string</returns>
        public override string ToString()
        {
            return string.Format("<{0}>", Name);
        }
        #endregion
    }
}
