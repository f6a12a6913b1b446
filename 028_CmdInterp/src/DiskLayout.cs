using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
	/// <summary>
	/// Class DiskLayout - command with an optional arg
	/// </summary>
	public class DiskLayout : StubContext
    {
        public DiskLayout(string argName, string argUseFormat, params object[] argsToFormat)
			: base(argName, string.Format(argUseFormat, argsToFormat))
        {
        }

        /// <summary>
        /// Never fails; when no token is left the name is simply absent from argList.
        /// </summary>
        internal override bool ListView(List<string> tokens, List<string> tokensWithoutSwitch, Dictionary<string, string> argList)
        {
            //if there are any tokens at all, the optional is started. using this particular type assumes using any other parameters besides it is
            //faulty syntax
            if (tokens.Count > 0)
            {
                //get the optional value
                string arg = tokens[0];
                //add to arglist. key = type name, value = value
                argList.Add(Name, arg);
                //remove it for the tokens
                tokens.Remove(arg);
            }

            return true;
        }

        public override string ToString()
        {
            return string.Format("[{0}]", Name);
        }
    }
}
