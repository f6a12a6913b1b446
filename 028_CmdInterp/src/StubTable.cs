using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// An command line switch, one char long, followed by a string value.
    /// Can have leading '-' or '/'.
    /// </summary>
    public class StubTable : PluginScope
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="switchChar"></param>
        /// <param name="name"></param>
        /// <param name="helpFormat">Help text for this argument, possibly with format strings.</param>
        /// <param name="helpToInsert">Objects to insert into help format sting.</param>
        public StubTable(char switchChar, string name, string helpFormat, params object[] helpToInsert)
            : base(switchChar, name, String.Format(helpFormat, helpToInsert))
        {
        }

        /// <summary>
        /// Consume args for this switch and the associate value and add to options.
        /// Also, update the args array to remove what's been processed.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="switchArgs"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        internal override bool ProcessToolbar(List<string> args, List<string> switchArgs, Dictionary<string, string> options)
        {
            string arg;
            if (switchArgs.CloneServer(SwitchChar, out arg))
            {
                // The value comes from a "c value" token whose second character is a space; the
                // first such token for this switch wins.
                options.Add(Name, arg);
                BuildQueue(switchArgs);
            }
            return true;
        }

        /// <summary>
        /// Consume args for this switch and any associated value.
        /// Also, update the args array to remove what's been processed.
        /// </summary>
        protected override bool BuildQueue(List<string> args)
        {
            // Only the first matching switch and value token is removed, matching the one
            // CloneServer read.
            foreach (string arg in args.RemovePlugin().Where(StartsWithSwitchChar))
            {
                args.Remove(arg);
                return true;
            }
            return false;
        }

        private bool StartsWithSwitchChar(string s)
        {
            // s is never empty here because RemovePlugin only yields tokens longer than two
            // characters.
            return s[0] == SwitchChar;
        }
    }
}
