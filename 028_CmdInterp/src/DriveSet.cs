using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
	/// <summary>
	/// Class DriveSet - command with a mandatory arg
	/// </summary>
	public class DriveSet : StubContext
    {
        public DriveSet(string argName, string argUseFormat, params object[] argsUseFormatArgs)
            : base(argName, string.Format(argUseFormat, argsUseFormatArgs))
        {
        }

        /// <summary>
        /// Takes the first remaining token as the value and fails with usage text when none is
        /// left.
        /// </summary>
        internal override bool ListView(List<string> tokens, List<string> tokensWithoutSwitch, Dictionary<string, string> argList)
        {
            //could not get this arg...
            if (tokens.Count == 0)
            {
                System.Console.WriteLine(" Usage error: no value provided for mandatory argument '"+this.Name+"'");
                return false;
            }

            //get it
            string arg = tokens[0];
            //add to arglist. key = arg type name, value = arg value
            argList.Add(Name, arg);
            //remove it from tokens
            tokens.Remove(arg);

            return true;
        }

        public override string ToString()
        {
            return string.Format("<{0}>", Name);
        }
    }
}
