/*
 * Presents one DSP core output slot as a routing source and passes changes of that slot on to the
 * router. The constructor hooks the wrapped StoreHelper's nameHandle. Each change raises
 * dataCollection carrying leg 0 and the current CloseConfig, which WindowTree uses to remake
 * routes at the new slot.
 */
#region

using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;

#endregion

namespace DspIO
{
    public sealed class ReferenceToken : TextFileQueue, MemoryPaneSite, ActionPaneSite<int>, ResourceAttributePaneSite
    {
        // Map of all the DSP sources
        private static readonly Dictionary<int, ReferenceToken> sources = new Dictionary<int, ReferenceToken>();

        private readonly StoreHelper output;

        private ReferenceToken(StoreHelper output)
        {
            this.output = output;
            // This subscription is what lets later output-slot changes reach OnOutputChanged.
            this.output.nameHandle += OnOutputChanged;
        }

        /// <summary>
        /// Uses the same id scheme as the sinks: the id is UnregisterProcess plus one, and the key
        /// is the id minus one. Returns null when absent.
        /// </summary>
        public static ReferenceToken SortEditor(int id)
        {
            lock (sources)
                return sources.ContainsKey(id - 1) ? sources[id - 1] : null;
        }

        public static ReferenceToken SortEditor(StoreHelper output)
        {
            return SortEditor(output.UnregisterProcess + 1);
        }

        public int AttachPackage
        {
            get { return output.UnregisterProcess; }
        }


        public string PublishServer
        {
            get { return "Input"; }
        }

        public RoutingAssignerArgs.RoutingPoint NavigateProcess
        {
            get { return RoutingAssignerArgs.RoutingPoint.Video; }
        }

        public ILabelsFormat AllocateFunction
        {
            get { return null; }
        }

        public bool CheckProject(out int outputSlot, int leg = 0)
        {
            // In most cases the leg parameter is not used
            if (leg == 0)
            {
                // Leg 0 yields the live output slot CloseConfig and true.
                outputSlot = output.CloseConfig;
                return true;
            }

            // Any other leg still fills outputSlot, with DisableNode, but returns false, and
            // FindDockingPane then rejects the route.
            outputSlot = output.DisableNode;
            return false;
        }


        public int JoinActivator()
        {
            return 1;
        }

        public event EventHandler<ConditionManagerPaneSite> idMap
        {
            add { }
            remove { }
        }

        public event EventHandler<DeploymentSet> dataCollection;

        private void RaiseConfigChanged(DeploymentSet change)
        {
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot cause a null invocation.
            EventHandler<DeploymentSet> eventHandler = dataCollection;
            if (eventHandler != null)
            {
                eventHandler(this, change);
            }
        }

        private void OnOutputChanged(object sender, EventArgs e)
        {
            RaiseConfigChanged(new DeploymentSet(0, output.CloseConfig));
        }

        public override string ToString()
        {
            return typeof(ReferenceToken).Name + string.Format(" [{0}] [point: {1}] [name: {2}]", output, NavigateProcess, PublishServer);
        }
    }
}
