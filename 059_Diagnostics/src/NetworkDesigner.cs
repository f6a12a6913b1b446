/*
 * Provides the METHods command, which prints the method names from the Toolbox's
 * JoinControl.UnregisterNode in sorted order. If a "filter" option is given, only names containing
 * that string are printed. StubTree holds the filter text so that its CloneDevice method can serve
 * as the Where predicate.
 */
using System;
using System.Linq;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class NetworkDesigner
    {
        private const string currentFilter= "filter";

        private readonly Toolbox wrapperList;
        private XmlFileTree previousMessage;

        public NetworkDesigner(Toolbox currentFilter)
        {
            wrapperList = currentFilter;
            Cmd = new XmlFileTree("METHods", "Prints unique methods that have been called by dispatcher operations.", CheckPartition, new PaneStack(NetworkDesigner.currentFilter, "Only methods containing the provided string will be displayed."));
        }

        public XmlFileTree Cmd
        {
            get
            {
                return previousMessage;
            }
            private set => previousMessage = value;
        }

        private void CheckPartition(EmulatorList currentFilter)
        {
            var node = new StubTree();
            var timers = wrapperList.JoinControl.UnregisterNode.AsEnumerable();
            // CloneOptions writes the filter text directly into the StubTree field through out, so
            // the predicate sees it. When the option is absent, no Where is applied.
            if (currentFilter.CloneOptions(NetworkDesigner.currentFilter, out node.currentFilter))
            {
                timers = timers.Where(node.CloneDevice);
            }

            // OrderBy uses the default string comparer, so the order follows the current culture.
            foreach (string method in timers.OrderBy(name => name))
            {
                Console.WriteLine(method);
            }
        }

        private sealed class StubTree
        {
            public string currentFilter;

            /// <summary>
            /// Performs a case-sensitive substring test of one method name against the captured
            /// filter text.
            /// </summary>
            internal bool CloneDevice(string currentFilter)
            {
                return currentFilter.Contains(this.currentFilter);
            }
        }
    }
}
