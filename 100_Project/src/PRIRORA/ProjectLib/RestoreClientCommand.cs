using System;
using System.Linq;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// A Command to send a single restore request to the client who just made the blank connection request.
    /// </summary>
    public class RestoreClientCommand : ServerCommand
    {
        /// <summary>
        /// Construct the multi-part command that clears the clients, 
        /// checks the FSData format, 
        /// and then restores the clients from FSData, 
        /// and then waits for the reply...
        /// </summary>
        /// <param name="selectedClient"></param>
        public RestoreClientCommand(ProxyClient selectedClient)
            : base(String.Format("Restoring {0}:{1}", selectedClient.Details.MachineName, selectedClient.Details.Type),
            new System.Collections.Generic.List<ProxyClient>() { selectedClient })
        {
            NeedsModalDialog = true;
            NeedsStatusBarIndicator = true;
        }
        protected override void CreateMainWorkElement()
        {
            // The constructor always sets one target, so this only trips if TargetProxies was
            // changed afterwards.
            if (TargetProxies.Count != 1)
                throw new System.InvalidOperationException("Can only restore one client!");

            ProxyClient rClient = TargetProxies.FirstOrDefault();
            // The single target is restored on its own; other clients are untouched.
            MainWorkElement = new LoadClientFromLatestWorkElement(JobId, Description, rClient);
        }
        protected override void CreateErrorRecoveryWorkElement()
        {
            // A failed restore leaves the client cleared, not half restored.
            ErrorRecoveryWorkElement = new ClearForLoadWorkElement(JobId, "Clear after restore error", TargetProxies);
        }
    }
}
