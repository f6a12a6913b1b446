/*
 * Defines a menu command that runs either a callback with no parameters or a callback that
 * receives parsed parameters. The constructor chosen sets exactly one of the two, and SelectForm
 * tells them apart by whether the parameter array is null. ToString builds the command's help text
 * from its description followed by one aligned line per parameter.
 */
namespace PRIRORA.CmdInterp
{
    using System;
    using System.Linq;
    using System.Text;
using PRIRORA.UtilsLib;

    /// <summary>
    /// A command entry within a menu level
    /// </summary>
    public class DeploymentSerializer : StubList
    {
        private readonly BitmapScope action;
        private readonly OutlineType parsedAction;
        private readonly ToolbarStream[] parameters;

        /// <summary>
        /// Create a command that takes no parameters
        /// </summary>
        public DeploymentSerializer(string nameInstance, string handlerHandle, BitmapScope childOutput) : base(nameInstance, handlerHandle)
        {
            NetworkInvoker.ExitContext(childOutput != null);
            NetworkInvoker.ExitContext(!nameInstance.Contains(' '), "Command names must not have spaces");
            action = childOutput;
            // Leaving parameters null is what sends SelectForm down the branch with no parameters.
            parsedAction = null;
            parameters = null;
        }

        /// <summary>
        /// Create a command that can parse parameters
        /// </summary>
        public DeploymentSerializer(string nameInstance, string handlerHandle, OutlineType childOutput, params ToolbarStream[] queryMap) : base(nameInstance, handlerHandle)
        {
            NetworkInvoker.ExitContext(childOutput != null);
            NetworkInvoker.ExitContext(queryMap != null);
            NetworkInvoker.ExitContext(!nameInstance.Contains(' '), "Command names must not have spaces");
            action = null;
            parsedAction = childOutput;
            // A non-null array, even an empty one, sends SelectForm down the parsing branch.
            parameters = queryMap;
        }

        /// <summary>
        /// Invoke the command
        /// </summary>
        public void SelectForm()
        {
            if (parameters == null)
            {
                action();
            }
            else
            {
                // The converter is built from the declared parameters, and the callback runs only
                // when it reports Valid; otherwise the command prints just the trailing blank
                // line.
                ProjectConverter parser = new ProjectConverter(parameters);
                if (parser.Valid)
                {
                    parsedAction(parser);
                }
            }

            Console.WriteLine();
        }

        /// <summary>
        /// Return formatted string containing help
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(" " + Help);
            builder.AppendLine();
            // A command with no parameters or an empty array gets only the indented description
            // and a blank line.
            if (parameters != null && parameters.Length != 0)
            {
                // The width is the longest parameter text: names "n" and "count" give 5, so "n" is
                // padded with four spaces before its tab and help.
                int width = parameters.OrderBy(parameter => parameter.ToString().Length).Last().ToString().Length;
                foreach (ToolbarStream parameter in parameters)
                {
                    builder.AppendLine(parameter.ClearComponent(width));
                }
            }

            return builder.ToString();
        }
    }
}
