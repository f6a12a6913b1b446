/*
 * Provides the START command. If the Toolbox already reports running it does nothing; otherwise it
 * calls QuoteFile and prints success or failure from the boolean that call returns.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class ComponentTable
    {
        private readonly Toolbox currentFilter;
        private XmlFileTree wrapperList;

        public ComponentTable(Toolbox currentFilter)
        {
            this.currentFilter = currentFilter;
            Cmd = new XmlFileTree("START", "Starts profiling.", SelectPartition);
        }

        public XmlFileTree Cmd
        {
            get
            {
                return wrapperList;
            }
            private set => wrapperList = value;
        }

        private void SelectPartition()
        {
            // Starting while already running is silent, matching STOP's guard when profiling is
            // stopped.
            if (currentFilter.IsRunning)
            {
                return;
            }
            Console.WriteLine(currentFilter.QuoteFile()
                ? "Dispatcher profiling started."
                : "Failed to start dispatcher profiling.");
        }
    }
}
