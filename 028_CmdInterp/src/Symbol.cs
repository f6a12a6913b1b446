using System;
using System.Linq;
using System.Text;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// An command, which in this interpreter is used to perform a function.
    /// </summary>
    public class Symbol : AssemblyService
    {
        #region Fields
        /// <summary>
        /// Command action for commands with no arguments.
        /// </summary>
        private readonly MenuItemSite simpleAction;

        /// <summary>
        /// Command action for commands with arguments.
        /// </summary>
        private readonly ComponentFactory action;

        /// <summary>
        /// Arguments of the command.
        /// </summary>
        private readonly RegistryProvider[] arguments;
        #endregion

        #region Constructor

        /// <summary>
        /// Initialises the command with no arguments.
        /// </summary>
        /// <param name="name">Command name; used by users to call the command.</param>
        /// <param name="help">Help to show to users explaining what the command does and how to use it.</param>
        /// <param name="action">Method to call to perform the command.</param>
        public Symbol(string name, string help, MenuItemSite action)
            : base(name, help)
        {
            this.simpleAction = action;
            this.action = null;
            this.arguments = null;
        }

        /// <summary>
        /// Initialises the command with the specified arguments.
        /// </summary>
        /// <param name="name">Command name; used by users to call the command.</param>
        /// <param name="help">Help to show to users explaining what the command does and how to use it.</param>
        /// <param name="action">Method to call to perform the command.</param>
        /// <param name="arguments">Arguments that users must/can use when calling the command.</param>
        public Symbol(
            string name,
            string help,
            ComponentFactory action,
            params RegistryProvider[] arguments)
            : base(name, help)
        {
            this.simpleAction = null;
            this.action = action;
            this.arguments = arguments;
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Tries to read any arguments that need to be read, then calls the command action 
        /// and passes in any arguments.
        /// </summary>
        public void CleanTextFile()
        {
            // A null argument array marks a command built with the no-argument constructor; the
            // params constructor yields an empty array, not null, when no arguments are given, so
            // such commands take this else branch.
            if (arguments == null)
            {
                // no args
                this.simpleAction();
            }
            else
            {
                // args
                StreamStream args = new StreamStream(this.arguments);
                // When the arguments are not valid the action is skipped silently here; any usage
                // message has to come from the argument reading itself.
                if (args.Valid)
                {
                    this.action(args);
                }
            }

            // add a blank line after the command is run - before output
            Console.WriteLine();
        }

        /// <summary>
        /// Gets help on the command including the arguments and what they're used for.
        /// </summary>
        /// <returns>Command help.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format(" {0}\n\n", this.Help));
            // Commands without arguments show only their help line.
            if (this.arguments != null && this.arguments.Length > 0)
            {
                // Sorting by length and taking the last gives the longest formatted argument,
                // brackets included, which becomes the padding width so every OrderDisk call gets
                // a non-negative pad.
                int longestArgumentLength = arguments.OrderBy(
                    argument => argument.ToString().Length).Last().ToString().Length;
                foreach (RegistryProvider arg in this.arguments)
                {
                    sb.AppendLine(arg.OrderDisk(longestArgumentLength));
                }
            }

            return sb.ToString();
        }

        #endregion
    }
}
