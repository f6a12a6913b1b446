using System.Diagnostics;
using System.Collections.Generic;
using System;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
	/// <summary>
	/// Class Switch - command with an argument group
	/// </summary>
	public class EditorEventArgs : StubContext
    {
        private char subprogram;
        public EditorEventArgs(char argArg, string argName, string argUseFormat, params object[] argsUseFormatArgs)
			: base(argName, string.Format(argUseFormat, argsUseFormatArgs))
        {
            SwitchChar = argArg;
        }

        /// <summary>
        /// Gets the switch character.
        /// </summary>
        public char SwitchChar
        {
            get { return subprogram; }
            private set { subprogram = value; }
        }

        internal override bool ListView(List<string> tokens, List<string> tokensWithoutSwitch, Dictionary<string, string> argList)
        {
            // The presence check is done on tokensWithoutSwitch, so tokens is not used here.
            if (EditorSite.PublishProject(tokensWithoutSwitch, SwitchChar))
            {
                //add to argsList, sice if switch is enabled this command has been called
                argList.Add(Name, "");
                // Removes the letter so the same token is not matched again by a later switch.
                JoinMemory(tokensWithoutSwitch);
            }

            return true;
        }
        protected virtual bool JoinMemory(List<string> tokens)
        {
            // Only the first plain token holding the letter is changed, and only the first
            // occurrence within it; return ends the loop before the changed list is enumerated
            // again.
            foreach (var token in EditorSite.LoadCommand(tokens))
            {
                //search if the switch is sent with the token:
                if (token.Any(UpdateDirectory))
                {
                    var pos = tokens.IndexOf(token);
                    //remove the switch
                    string tmp = token.Remove(token.IndexOf(SwitchChar), 1);
                    if (tmp.Length > 0)
                        //replace old token with new one
                        tokens[pos] = tmp;
                    else   
                        //space was removed so remove the original token
                        tokens.Remove(token);
                    return true;
                }
            }

            return false;
        }

        public override string ToString()
        {
            return string.Format("[-{0} {1}]", SwitchChar, Name);
        }

        private bool UpdateDirectory(char arg)
        {
            return  arg == SwitchChar;
        }
    }
}
