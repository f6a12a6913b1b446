/*
 * Provides the Reset command. With the "mode" flag it only reports whether the Toolbox's
 * ToggleReference is in automatic or manual reset mode. Without the flag it calls DisposeVector on
 * the Toolbox and prints that profiling was reset.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class AssemblyList
    {
        private const string currentFilter = "mode";

        private readonly Toolbox wrapperList;
        private XmlFileTree previousMessage;

        public AssemblyList(Toolbox currentFilter)
        {
            wrapperList = currentFilter;
            Cmd = new XmlFileTree("Reset", "Resets profiling.", CheckPartition, new IconDictionary('m', AssemblyList.currentFilter, "Displays the reset mode."));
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
            // The flag is checked first, so passing it never resets anything: reporting the mode
            // and resetting are mutually exclusive.
            if (currentFilter.DeployAddin(AssemblyList.currentFilter))
            {
                Console.WriteLine("Reset mode is {0}.", wrapperList.ToggleReference.ToggleImage ?
                    "automatic" : "manual");
            }
            else
            {
                wrapperList.DisposeVector();
                Console.WriteLine("Reset Dispatcher profiling.");
            }
        }
    }
}
