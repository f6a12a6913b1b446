using System;
using System.Linq;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {
    ///<summary>Prints unique methods that have been called by dispatcher operations.</summary>
    internal sealed class ConfigService {

        /// <summary>'Filter' - Filters method names to only those containing a yo-yo.</summary>
        private const string FilterOption = "filter";

        ///<summary>The dispatcher profiling.</summary>
        private readonly ToolboxToken profiling;

        ///<summary>Accessor backer for the <see cref="Cmd"/> property.</summary>
        private PaneEventArgs cmd;

        ///<summary>Initializes the Diagnostics class for the specified dispatcher profiling.</summary>
        public ConfigService(ToolboxToken profiling) {
            this.profiling = profiling;

            Cmd = new PaneEventArgs(
                "METHods",
                "Prints unique methods that have been called by dispatcher operations.",
                Handle,
                new DiskLayout(FilterOption, "Only methods containing the provided string will be displayed."));
        }

        ///<summary>
        ///<para>The <see cref="PaneEventArgs"/> [CmdLet].</para>
        ///<para>Prints unique methods that have been called by dispatcher operations.</para>
        ///</summary>
        public PaneEventArgs Cmd {
            get { return cmd; }
            private set { cmd = value; }
        }

        ///<summary>Handler of the [CmdLet].</summary>
        private void Handle(PluginInvoker args) {
            string filter;

            // The names come as a lazy sequence, so the filter and the sort are applied only when
            // the loop enumerates them.
            var n = profiling.ExitProject.OrderAspect.AsEnumerable();

            // The filter is an ordinal, case-sensitive substring match, so "Load" does not match
            // "onload".
            if(args.JoinMemory(FilterOption, out filter))
                n = n.Where(name => name.Contains(filter));

            // The names are sorted by the default string comparer, so they print alphabetically
            // whether or not a filter was given.
            foreach(var method in n.OrderBy(name => name))
                Console.WriteLine(method);
        }
    }

}
