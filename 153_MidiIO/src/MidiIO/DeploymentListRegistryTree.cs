namespace MidiIO
{
    using PRIRORA.RoutingEngine;
    using System;

    /// <summary>
    /// MidiSignalRouter
    /// Provides MEF interface for the implementation
    /// </summary>
    public interface DeploymentListRegistryTree : FunctionInvokerRegistryTree<LineCollectionRegistryTree, ServerProviderRegistryTree>
	{
        /// <summary>
        /// Implementers raise this event with a ServerProviderRegistryTree message.
        /// </summary>
        event EventHandler<ServerProviderRegistryTree> managerListAndcancelInitialized;
    }
}
