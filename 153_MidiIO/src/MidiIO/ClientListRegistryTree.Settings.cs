/*
 * Wraps a port object created in the constructor. Each parentVersion notification from it is
 * rewrapped as a new ServerProviderRegistryTree around the carried MidiMessage and re-raised
 * through managerListAndcancelInitialized. The route name includes Index, and disposal detaches
 * and disposes the port before the base class runs its own cleanup.
 */
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

using System;
using System.ComponentModel.Composition;

namespace MidiIO
{
    public class ClientListRegistryTree : RegistryLayoutRegistryTree, DeploymentListRegistryTree, FunctionInvokerRegistryTree<LineCollectionRegistryTree, ServerProviderRegistryTree>, ProcessDesignerRegistryTree, ImageTypeRegistryTree, ResourceRegistryTree<int>
    {
        public const int handlerMapAndcancelInitialized = 1;

        public ClientListRegistryTree(int urlList) : base(urlList, handlerMapAndcancelInitialized)
        {
            SourceSummer = new SolutionQueueRegistryTree();
            SourceSummer.parentVersion += OrderEmulator;
        }

        String ImageTypeRegistryTree.RouteName { get { return "Input " + Index; } }

        public RoutingPoint RoutingPoint
        {
            get
            {
                return RoutingPoint.SourcePoint;
            }
        }

        public ProjectTypeRegistryTree<LineCollectionRegistryTree, ServerProviderRegistryTree> SourceSummer { get; private set; }

        public event EventHandler<ServerProviderRegistryTree> managerListAndcancelInitialized;

        private void JoinActivator(ServerProviderRegistryTree args)
        {
            // Copying the delegate to a local means a concurrent unsubscribe between the null
            // check and the call cannot cause a null invocation.
            EventHandler<ServerProviderRegistryTree> handler = managerListAndcancelInitialized;
            if (handler != null)
                handler(this, args);
        }

        private void OrderEmulator(object sender, DirectoryManagerRegistryTree<ServerProviderRegistryTree> e)
        {
            // Building a new argument object, rather than forwarding e.Activity, lets
            // ServerProviderRegistryTree turn a zero-velocity NoteOn into a NoteOff.
            JoinActivator(new ServerProviderRegistryTree(e.Activity.Data as MidiMessage));
        }

        protected override void BatchBuildSelection(bool urlList)
        {
            try
            {
                // On the finalizer path (false), the port, a managed object, is left alone.
                if (!urlList)
                    return;

                var sourceSummer = SourceSummer;
                if (sourceSummer != null)
                {
                    // Unsubscribing first stops the port from holding a reference back to this
                    // instance.
                    sourceSummer.parentVersion -= OrderEmulator;
                    sourceSummer.Dispose();
                }
                SourceSummer = null;
            }
            finally
            {
                // The finally block hands the flag to the base class on both paths, even if the
                // port's Dispose throws.
                base.BatchBuildSelection(urlList);
            }
        }
    }
}
