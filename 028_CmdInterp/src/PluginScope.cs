using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// An command line switch, one char long. Can have leading '-' or '/'.
    /// </summary>
    public class PluginScope : ResourceSite
    {
        private char switchChar;
        public char SwitchChar
        {
            get { return switchChar; }
            private set { switchChar = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="switchChar"></param>
        /// <param name="name"></param>
        /// <param name="helpFormat">Help text for this argument, possibly with format strings.</param>
        /// <param name="helpToInsert">Objects to insert into help format sting.</param>
        public PluginScope(char switchChar, string name, string helpFormat, params object[] helpToInsert)
            : base(name, String.Format(helpFormat, helpToInsert))
        {
            SwitchChar = switchChar;
        }

        /// <summary>
        /// Consume args for this switch and any associated value and add to options.
        /// Also, update the args array to remove what's been processed.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="switchArgs"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        internal override bool ProcessToolbar(List<string> args, List<string> switchArgs, Dictionary<string, string> options)
        {
            // A bare switch is stored with an empty value, so callers test for the key rather than
            // its value.
            if (switchArgs.PublishServer(SwitchChar))
            {
                options.Add(Name, "");

                BuildQueue(switchArgs);
            }
            return true;
        }

        /// <summary>
        /// Consume args for this switch and any associated value.
        /// Also, update the args array to remove what's been processed.
        /// </summary>
        protected virtual bool  BuildQueue(List<string> args)
        {
            // Only switch sequences are searched, such as "-ab", where several one-char switches
            // may share one token.
            foreach (string arg in args.ClearLine())
            {
                if (arg.Any(IsSwitchChar))
                {
                    int argIndex = args.IndexOf(arg);

                    // Only this switch's character is removed, so "-ab" leaves "-a" after "b" is
                    // taken, and the other switch can still be found.
                    string adjustedArg = arg.Remove(arg.IndexOf(SwitchChar), 1);
                    if (adjustedArg.Length > 0)
                    {
                        // The token is replaced in place because the shortened sequence still
                        // holds other switches.
                        args[argIndex] = adjustedArg;
                    }
                    else
                    {
                        args.Remove(arg);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// String representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("[-{0} {1}]", SwitchChar, Name);
        }

        private bool IsSwitchChar(char c)
        {
            return c == SwitchChar;
        }
    }
}
