/*
 * Mandatory positional argument: RegisterPath stores the first positional word under Name and
 * removes it, so each argument consumes one word in order. With no word left it prints a usage
 * error and returns false. ToString shows the name in angle brackets.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    public class TreeNodeList : LineInfo
    {
        public TreeNodeList(string name, string description, params object[] formatArgs)
            : base(name, string.Format(description, formatArgs))
        {
        }

        internal override bool RegisterPath(
            List<string> positional, List<string> switches, Dictionary<string, string> values)
        {
            if (positional.Count == 0)
            {
                Console.WriteLine(" Usage error: no value provided for mandatory argument '" + Name + "'");
                return false;
            }

            string value = positional[0];
            values.Add(Name, value);
            positional.Remove(value);

            return true;
        }

        public override string ToString()
        {
            return string.Format("<{0}>", Name);
        }
    }
}
