using System;
using System.Linq;
using System.Text;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    ///     Defines a command that will print out help for the current level, or for a single command if
    ///     given an argument.
    /// </summary>
    /// <remarks>
    ///     This is by choice limited to one level of help printing at one time.
    ///     Looking up help from a command at a different level requires
    ///     entering the level first.
    /// </remarks>
    public class ProjectHelper : IconInfo
    {
        private readonly FormSite action;
        private readonly XmlFileEditor lineAction;
        private readonly LineInfo[] lines;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ProjectHelper" /> class.
        /// </summary>
        /// <param name="name">The command.</param>
        /// <param name="help">The help.</param>
        /// <param name="action">The print method.</param>
        public ProjectHelper(string name, string help, FormSite action) :
            base(name, help)
        {
            this.action = action;
            lineAction = null;
            lines = null;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ProjectHelper" /> class.
        /// </summary>
        /// <param name="name">The command.</param>
        /// <param name="help">The help.</param>
        /// <param name="lineAction">The method run with the parsed lines.</param>
        /// <param name="lines">The lines the command accepts.</param>
        public ProjectHelper(string name, string help, XmlFileEditor lineAction, params LineInfo[] lines) :
            base(name, help)
        {
            action = null;
            this.lineAction = lineAction;
            this.lines = lines;
        }

        /// <summary>
        ///     Print help
        /// </summary>
        public void PrintGroup()
        {
            // Exactly one of the two constructors' modes is active: a plain action when lines is
            // null, otherwise line parsing.
            if (lines == null)
            {
                action();
            }
            else
            {
                var stack = new StreamStack(lines);
                // The line action runs only when the parsed stack is valid; an invalid stack skips
                // it but still prints the trailing blank line.
                if (stack.Valid)
                {
                    lineAction(stack);
                }
            }

            Console.WriteLine();
        }


        /// <summary>
        ///     Formats a string to be used to print help.
        /// </summary>
        /// <seealso cref="System.Object.ToString()" />
        public override string ToString()
        {
            var text = new StringBuilder();

            text.AppendLine(" " + Help);
            text.AppendLine();

            // An empty or absent line list yields just the help text and a blank line.
            if (lines != null && lines.Length > 0)
            {
                // Sorting by length only serves to find the longest name, which becomes the shared
                // pad width; printing below keeps the declared order.
                var ordered = lines.OrderBy(GetTextLength);

                var width = ordered.Last().ToString().Length;

                foreach (var line in lines)
                        text.AppendLine(line.OrderStore(width));
            }

            return text.ToString();
        }

        private static int GetTextLength(LineInfo line)
        {
            return line.ToString().Length;
        }
    }
}
