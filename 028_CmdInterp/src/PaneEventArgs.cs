/*
 * A command that runs in one of two modes, chosen by the constructor: a plain routine, or an
 * argument handler with subcommand definitions. UpdateTreeNode runs the routine when there are no
 * subcommands. Otherwise it builds a PluginInvoker from the subcommands and calls the handler only
 * when the invoker reports Valid. ToString renders the help text and a table of the subcommands.
 */
namespace PRIRORA.CmdInterp
{
    using System.Text;
    using System;
    using System.Linq;

    public class PaneEventArgs : NetworkScope
    {
        readonly TeltanexService routine;
        readonly ReferenceLoader argsHandler;
        readonly StubContext[] subcommands;

        // routine - used to handle command
        public PaneEventArgs(
            string command,
            string helpText,
            TeltanexService routine)
            : base(command, helpText)
        {
            this.routine = routine;
            argsHandler = null;
            subcommands = null;
        }

        // argsHandler - handle incoming commands.
        public PaneEventArgs(
            string command,
            string helpText,
            ReferenceLoader argsHandler,
            params StubContext[] subcommands)
            : base(command, helpText)
        {
            this.routine = null;
            this.argsHandler = argsHandler;
            this.subcommands = subcommands;
        }

        public void UpdateTreeNode()
        {
            // The mode depends on subcommands being null. The params constructor called with no
            // subcommands gets an empty array, so it still takes the handler path.
            if (subcommands == null)
            {
                routine();
            }
            else
            {
                var info = new PluginInvoker(subcommands);
                if (!info.Valid)
                {
                    // This early return also skips the trailing blank line.
                    return; // Invalid command
                }

                argsHandler(info);
            }

            Console.WriteLine();
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine(" " + Help);
            builder.AppendLine();

            if (subcommands != null
                && subcommands.Length > 0)
            {
                // The column width is the longest ToString of the subcommands. Ordering and
                // calling Last happen only when the array is non-empty, because Last throws on an
                // empty sequence.
                var longestCommandNameLength =
                    subcommands.OrderBy(entry => entry.ToString().Length)
                              .Last()
                              .ToString()
                              .Length;

                foreach (var subcommand in subcommands)
                {
                    builder.AppendLine(subcommand.CleanFunction(longestCommandNameLength));
                }
            }

            return builder.ToString();
        }
    }
}
