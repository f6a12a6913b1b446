using System;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// An optional command-line argument.
    /// </summary>
    public class DriveList : ResourceSite
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="helpFormat">Help text for this argument, possibly with format strings.</param>
        /// <param name="helpToInsert">Objects to insert into help format sting.</param>
        public DriveList(string name, string helpFormat, params object[] helpToInsert)
            : base(name, String.Format(helpFormat, helpToInsert))
        {
        }

        /// <summary>
        /// Get the value of this argument if there is one and add it to options.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="switchArgs"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        internal override bool ProcessToolbar(List<string> args, List<string> switchArgs, Dictionary<string, string> options)
        {
            // An empty list is not an error for an optional argument; the option is simply left
            // out of options.
            if (args.Count > 0)
            {
                string arg = args[0];
                options.Add(Name, arg);
                args.Remove(arg);
            }
            return true;
        }

        /// <summary>
        /// String representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("[{0}]", Name);
        }
    }
}
