using System;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// A command-line argument.
    /// </summary>
    public class Project : ResourceSite
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="helpFormat">Help text for this argument, possibly with format strings.</param>
        /// <param name="helpToInsert">Objects to insert into help format sting.</param>
        public Project(string name, string helpFormat, params object[] helpToInsert)
            : base(name, String.Format(helpFormat, helpToInsert))
        {
        }

        /// <summary>
        /// Get the value of this argument and add it to options.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="switchArgs"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        internal override bool ProcessToolbar(List<string> args, List<string> switchArgs, Dictionary<string, string> options)
        {
            // A mandatory argument takes the first remaining positional value, so arguments must
            // be processed in their declared order.
            if (args.Count == 0)
            {
                Console.WriteLine(" Usage error: no value provided for mandatory argument '" + Name + "'");
                return false;
            }

            string arg = args[0];
            // Dictionary.Add throws if an option with this name was already stored.
            options.Add(Name, arg);
            // Removes the first element equal to arg, which is args[0].
            args.Remove(arg);

            return true;
        }

        /// <summary>
        /// String representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("<{0}>", Name);
        }
    }
}
