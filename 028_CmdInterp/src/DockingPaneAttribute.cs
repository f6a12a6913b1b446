using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Helpers for finding command-line switches in argument lists.
    /// </summary>
    internal static class DockingPaneAttribute
    {
        /// <summary>
        /// Get lines that do not represent switch and value pairs nor switch sequences.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        internal static IEnumerable<string> ClearLine(this IEnumerable<string> args)
        {
            // A switch and value pair is stored as one token with a space at index 1, e.g. "f
            // name"; every other token counts as a plain or sequence token.
            return args.Where(arg => (arg.Length < 2 || arg[1] != ' '));
        }

        /// <summary>
        /// Get lines that represent switch and value pairs.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        internal static IEnumerable<string> RemovePlugin(this IEnumerable<string> args)
        {
            // Requires length over 2, so a token like "f " with no value is in neither set.
            return args.Where(arg => (arg.Length > 2 && arg[1] == ' '));
        }

        /// <summary>
        /// Test if any line contains the char switch.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="psw"></param>
        /// <returns></returns>
        internal static bool PublishServer(this IEnumerable<string> args, char psw)
        {
            var iArgs = args.ToArray();

            // In sequence tokens the char may appear anywhere, so a positional argument containing
            // the char also counts as this switch.
            return iArgs.ClearLine().Any(sarg => sarg.Any(s => s == psw))
                   || iArgs.RemovePlugin().Any(a => a[0] == psw);
        }

        /// <summary>
        /// Get the value associated with the switch character,
        /// if the switch character says there is a value.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="psw"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        internal static bool CloneServer(this IEnumerable<string> args, char psw, out string arg)
        {
            var argsArray = args.RemovePlugin().Where(a => a[0] == psw).ToArray();
            if (argsArray.Length == 0)
            {
                arg = null;
                return false;
            }

            // Substring(2) skips the switch char and the space: "f  my.txt" gives "my.txt".
            arg = argsArray[0].Substring(2).Trim();
            return true;
        }
    }
}
