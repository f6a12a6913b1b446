using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// The "Methods" command group.
    /// </summary>
    internal sealed class MethodsCmdGroup
    {
        /// <summary>
        /// The <see cref="Cmd.Switch"/> for filtering displayed methods.
        /// </summary>
        private const string FilterSwitch = "filter";
        
        /// <summary>
        /// Operates on a dispatcher profiler.
        /// </summary>
        private readonly PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler profiler;
        
        /// <summary>
        /// Backing property for <see cref="Cmd"/>.
        /// </summary>
        private PRIRORA.CmdInterp.Cmd cmd;

        /// <summary>
        /// Initializes instance.
        /// </summary>
        /// <param name="profiler">The dispatcher profiler to control.</param>
        public MethodsCmdGroup(
            PRIRORA.Diagnostics.DispatcherWork.DispatcherProfiler profiler)
        {
            this.profiler = profiler;
            Cmd = new PRIRORA.CmdInterp.Cmd(
                @"METHods",
                "Prints unique methods that have been called by dispatcher " +
                    "operations.",
                OnMethods,
                new OptionalArgument(
                    MethodsCmdGroup.FilterSwitch,
                    "Only methods containing the provided string will be displayed."));
        }

        /// <summary>
        /// Gets the <see cref="Cmd"/>.
        /// </summary>
        public PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                return cmd;
            }
            private set
            {
                cmd = value;
            }
        }
        
        /// <summary>
        /// Methods <see cref="Cmd"/> delegate.
        /// </summary>
        /// <param name="args">The
        /// <see cref="UserArgumentValues"/>.</param>
        private void OnMethods(UserArgumentValues args)
        {
            string filter;
            // Filtering is applied lazily on top of the profiler's method collection.
            IEnumerable<string> methods =
                profiler.MethodCallProfiler.MethodNames.AsEnumerable();
            if (args.GetValueForArgument(
                MethodsCmdGroup.FilterSwitch, out filter))
            {
                // Contains is ordinal and case-sensitive, so "load" does not match "Load".
                methods = methods.Where(m => m.Contains(filter));
            }

            // Ordering uses the current culture's default string comparison, so the output is
            // alphabetical whatever order the profiler stores methods in.
            foreach (string method in methods.OrderBy(m => m))
            {
                System.Console.WriteLine(method);
            }
        }
    }
}
