/*
 * Registers a METHods console command that prints method names taken from the profiler's collected
 * data in ascending order, one per line. When the optional filter argument is given, only names
 * containing it are printed. The constructor wraps Execute in the Cmd, which callers read to
 * register the command.
 */
using System;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.DispatcherWork;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// METHods command sub-class.
    /// </summary>
    internal sealed class TreeNodeDictionary
    {
        #region Fields and constants

        /// <summary>
        /// The argument declaration and the lookup in Execute both use this name, so the two stay
        /// in step.
        /// </summary>
        private const string FilterArgument = "filter";

        private readonly DispatcherProfiler profiler;

        private Cmd cmd;

        #endregion Fields and constants

        #region Methods and properties

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="profiler">Dispatcher profiler
        /// data collection.</param>
        public TreeNodeDictionary(DispatcherProfiler profiler)
        {
            this.profiler = profiler;

            this.Cmd = new Cmd(
                "METHods",
                "Prints unique methods that have been called by dispatcher operations.",
                this.Execute,
                new OptionalArgument(TreeNodeDictionary.FilterArgument, "Only methods containing the provided string will be displayed."));
        }

        public Cmd Cmd
        {
            get { return this.cmd; }

            private set { this.cmd = value;}
        }

        /// <summary>
        /// Implements the Methods command.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        private void Execute(UserArgumentValues arguments)
        {
            string filter;
            // AsEnumerable types the sequence as IEnumerable, so the optional Where below can be
            // assigned back to the same variable.
            var methods = this.profiler.CloneWindow.CloneWindow.AsEnumerable();

            if (arguments.GetValueForArgument
            (
                TreeNodeDictionary.FilterArgument,
                out filter
            ))
            {
                // The match is a case-sensitive substring test.
                methods = methods.Where(method => method.Contains(filter));
            }

            // Because the query is deferred, the profiler's collection is enumerated only here.
            foreach (var name in methods.OrderBy(name => name))
            {
                Console.WriteLine(name);
            }
        }

        #endregion Methods and properties
    }
}
