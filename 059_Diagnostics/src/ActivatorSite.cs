/*
 * Provides the STOP command. Its handler does nothing when the Toolbox is not running; otherwise
 * it calls ConnectToolbox and prints success or failure from the boolean that call returns.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class ActivatorSite
    {
        private readonly Toolbox currentFilter;
        private XmlFileTree wrapperList;

        public ActivatorSite(Toolbox currentFilter)
        {
            this.currentFilter = currentFilter;
            Cmd = new XmlFileTree("STOP", "Stops profiling.", SelectPartition);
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
            // This guard makes STOP silent, printing no message, when profiling is already
            // stopped.
            if (!currentFilter.IsRunning)
            {
                return;
            }
            Console.WriteLine(currentFilter.ConnectToolbox()
                ? "Dispatcher profiling stopped."
                : "Failed to stop dispatcher profiling.");
        }
    }
}
