using System.Collections.Generic;

namespace PRIRORA.ProjectLib
{

    /// <summary>
    /// Copies the client data from src to dest
    /// </summary>
    public class CopyClientCommand : ServerCommand
    {
        private readonly ProxyClient sourceClient;
        private readonly ProxyClient destClient;

        /// <summary>
        /// Construct the multi-part command that clears the clients, 
        /// checks the FSData format, encodes the client data to FSData, 
        /// and then restores the clients from FSData, 
        /// and then waits for the reply...
        /// </summary>
        /// <param name="sourceClient">Client whose data is being copied</param>
        /// <param name="destClient">New client to receive the data</param>
        public CopyClientCommand(ProxyClient sourceClient, ProxyClient destClient)
            : base("Copy data from " + sourceClient.Details.MachineName + " to " + destClient.Details.MachineName,
            new List<ProxyClient>() { destClient })

        {
            this.sourceClient = sourceClient;
            this.destClient = destClient;

            NeedsModalDialog = true;
            NeedsStatusBarIndicator = true;
        }
        protected override void CreateMainWorkElement()
        {
            // Source and destination go to the work element directly rather than through
            // TargetProxies.
            MainWorkElement = new SyncProxyClientWorkElement(JobId, Description, sourceClient, destClient);
        }
        protected override void CreateErrorRecoveryWorkElement()
        {
            // if the error is in restoring, this would restore what we cleared...
            ErrorRecoveryWorkElement = new ClearForLoadWorkElement(JobId, "Clear after copy error", TargetProxies);
        }
    }
}
