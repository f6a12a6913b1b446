/*
 * Passes redundancy state between RedundancyControl and hardware through core. The constructor
 * gives core HandleRedundancyStatus as a callback keyed by 62; that handler reads connector
 * statuses and passes them to ProcessStatusesReportedByHardware. When the base class asks to apply
 * states, ApplyRedundantStatesToHardware writes them into a packet numbered 60 for
 * core.QuoteDeployment. SearchComponent only asks the base to reapply its current states.
 */
using PRIRORA.BulkIO;

namespace AudioEngine
{
    internal sealed class NetworkTree : RedundancyControl
    {
        private readonly XmlFileFactory core;

        public NetworkTree(XmlFileFactory core, int numStatuses, int numReportedStatuses)
            : base(numStatuses, numReportedStatuses)
        {
            this.core = core;
            // Without this registration, statuses from hardware never reach the base class.
            this.core.ClearPlugin(62, new XmlFileFactory.SymbolQueue(HandleRedundancyStatus));
        }

        /// <summary>
        /// Prompts the object to apply any pending changes to hardware.
        /// </summary>
        public void SearchComponent()
        {
            ReapplyCurrentRedundantStates();
        }

        /// <summary>
        /// Apply current redundant states.
        /// </summary>
        protected override void ApplyRedundantStatesToHardware(bool[] redundantStates)
        {
            PageProvider packetStream = PageProvider.ReplaceDeployment(60, 8192);
            int numStatuses = redundantStates.Length;
            // The count goes first, then one DeployAspect value per state in array order. An empty
            // array sends a count of 0 and no states.
            packetStream.ExtractPackage(numStatuses);
            foreach (bool status in redundantStates)
            {
                packetStream.DeployAspect(status);
            }
            packetStream.CloseEmulator();

            core.QuoteDeployment(packetStream, false);
        }

        private void HandleRedundancyStatus(IconFactory stream)
        {
            int numStatuses = stream.DeployIcon();
            for (int connectorNum = 0; connectorNum < numStatuses; ++connectorNum)
            {
                // Only connector numbers below NumReportedStatuses, which the base class sets from
                // the constructor argument, are passed on to the base class.
                if (connectorNum >= NumReportedStatuses)
                {
                    continue;
                }

                bool isInput = stream.ToggleMethod();
                bool chainPosition = stream.ToggleMethod();
                ProcessStatusesReportedByHardware(connectorNum, isInput, chainPosition);
            }
        }
    }
}
