/*
 * Optional positional argument: RegisterPath takes the first positional word, if any, stores it
 * under Name and removes it from the list, and returns true even when there is none. ToString
 * shows the name in square brackets.
 */
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    public class TextFileInvoker : LineInfo
    {
        public TextFileInvoker(string name, string description, params object[] formatArgs)
            : base(name, string.Format(description, formatArgs))
        {
        }

        internal override bool RegisterPath(
            List<string> positional, List<string> switches, Dictionary<string, string> values)
        {
            if (positional.Count > 0)
            {
                string value = positional[0];
                values.Add(Name, value);
                positional.Remove(value);
            }

            return true;
        }

        public override string ToString()
        {
            return string.Format("[{0}]", Name);
        }
    }
}
