/*
 * Extension helpers that split argument tokens into plain tokens and pairs whose second character
 * is a space, such as "o out.txt", then test for a switch character or read its value.
 */
using System;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    internal static class EditorSite
    {
        internal static System.Collections.Generic.IEnumerable<string> LoadCommand(this System.Collections.Generic.IEnumerable<string> argList)
        {
            return argList.Where(arg => arg.Length < 2 || arg[1] != ' ');
        }
        internal static System.Collections.Generic.IEnumerable<string> CleanEditor(this System.Collections.Generic.IEnumerable<string> argList)
        {
            return argList.Where(arg => arg.Length > 2 && arg[1] == ' ');
        }
        internal static bool PublishProject(this System.Collections.Generic.IEnumerable<string> argList, char argArgSwitch)
        {
            // Copied to an array once so both filters below read the same tokens without
            // enumerating the source twice.
            string[] args = argList.ToArray();
            // A plain token matches if the switch character appears anywhere in it, so "-ab"
            // matches both a and b, while a pair matches only by its first character.
            return LoadCommand(args).Any(token => token.Any(c => c == argArgSwitch))
            || CleanEditor(args).Any(token => token[0] == argArgSwitch);
        }
        internal static bool ListView(this System.Collections.Generic.IEnumerable<string> argList, char argArgSwitch, out string argArgValue)
        {
            var res = new System.Collections.Generic.List<string>(argList.CleanEditor().Where(token => token[0] == argArgSwitch));
            if (res.Count == 0)
            {
                argArgValue=null;
                return false;
            }
            // Drops the switch character and the space, then trims, so "o  out.txt" gives
            // "out.txt"; later pairs for the same switch are ignored.
            argArgValue= (res[0].Substring(2)).Trim();
            return true;
        }
    }
}
