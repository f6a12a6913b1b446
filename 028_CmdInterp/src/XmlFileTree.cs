using System;
using System.Linq;
using System.Text;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Represents a command that can be entered by a user.
    /// </summary>
    public class XmlFileTree : BuilderEditor
    {
        // Exactly one of the two delegates is not null
        private readonly DirectoryType currentFilter; // Command without arguments
        /// <summary>
        /// Set only by the argument constructor; the other constructor leaves it and the parameter
        /// array null.
        /// </summary>
        private readonly ComponentFactory wrapperList; // Command with arguments
        /// <summary>
        /// Null marks a command without arguments; an empty array still goes through argument
        /// parsing.
        /// </summary>
        private readonly ActivitySettings[] previousMessage; // Argument set

        #region Constructors

        /// <summary>
        /// Create a command without arguments
        /// </summary>
        /// <param name="currentFilter">Name of command</param>
        /// <param name="wrapperList">Help text for printing by the help command</param>
        /// <param name="previousMessage">Delegate to be called when the command is entered</param>
        public XmlFileTree(string currentFilter, string wrapperList, DirectoryType previousMessage)
            : base(currentFilter, wrapperList)
        {
            this.currentFilter = previousMessage;
            this.wrapperList = null;
            this.previousMessage = null;
        }

        /// <summary>
        /// Create a command with arguments
        /// </summary>
        /// <param name="currentFilter">The Name of the command</param>
        /// <param name="wrapperList">Help text for printing by the help command</param>
        /// <param name="previousMessage">Delegate to be called when the command is entered</param>
        /// <param name="activeVersion">Parameters to match arguments on command line</param>
        public XmlFileTree(string currentFilter, string wrapperList, ComponentFactory previousMessage, params ActivitySettings[] activeVersion)
            : base(currentFilter, wrapperList)
        {
            this.currentFilter = null;
            this.wrapperList = previousMessage;
            this.previousMessage = activeVersion;
        }
        #endregion Constructors

        #region Running This Command
        /// <summary>
        /// Run this command.
        /// </summary>
        public void UnregisterResource()
        {
            // Decides by the parameter array, not the delegates, so a null array calls the
            // argument-free delegate.
            if (previousMessage == null) // without parameters
            {
                // Run it
                currentFilter();
            }
            else // with parameters
            {
                EmulatorList arguments = new EmulatorList(previousMessage);
                // The delegate runs only when the arguments parse as valid; otherwise nothing
                // runs, but the blank line is still printed.
                if (arguments.Valid)
                {
                    // Run it with the parameters
                    wrapperList(arguments);
                }
            }
            Console.WriteLine();
        }
        #endregion Running This Command

        #region TemplateCollection
        /// <summary>
        /// Format for help
        /// </summary>
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();

            // Help description
            builder.AppendLine(" " + Help);
            builder.AppendLine();

            // Commands without parameters, or with an empty set, print only their help text and a
            // blank line.
            if (this.previousMessage != null && previousMessage.Length > 0)
            {
                // Calculate justification padding
                int width = this.previousMessage.OrderBy(p => p.ToString().Length).Last().ToString().Length;

                // Write all parameters, left-justified
                foreach (ActivitySettings parameter in this.previousMessage)
                {
                    builder.AppendLine(parameter.DeployAddin(width));
                }
            }

            return builder.ToString();
        }
        #endregion TemplateCollection
    }
}
