using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
	/// <summary>
	/// Class Option - command with an argument group
	/// </summary>
	public class OptionsLayout : EditorEventArgs
    {
        /// <summary>
        /// The text is formatted here and a zero-argument array is passed on, so the base format
        /// pass leaves it as it is, unless it contains braces.
        /// </summary>
        public OptionsLayout(char argArg, string argName, string argUseFormat, params object[] argsUseFormatArgs)
			: base(argArg, argName, string.Format(argUseFormat, argsUseFormatArgs), new object[0])
        {
        }

        internal override bool ListView(List<string> tokens, List<string> tokensWithoutSwitch, Dictionary<string, string> argList)
        {
            string value;
            if (EditorSite.ListView(tokensWithoutSwitch, SwitchChar, out value))
            {
                //add to argsList, sice switch is enabled, this command has been called
                //add the switch's value
                argList.Add(Name, value);
                // Removes the valued token so a repeated option with the same letter is left in
                // the list.
                JoinMemory(tokensWithoutSwitch);
            }

            return true;
        }
        protected override bool JoinMemory(List<string> argsList)
        {
            //goes through the list of the same type commands
            foreach (var token in EditorSite.CleanEditor(argsList).Where(EnableDisk))
            {
                //search if the command is present
                argsList.Remove(token);
                // Returning right after Remove keeps the enumeration from running over the changed
                // list.
                return true;
            }

            return false;
        }
        private bool EnableDisk(string arg)
        {
            return arg[0] == SwitchChar;
        }
    }
}
