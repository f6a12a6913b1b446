/*
 * Exposes an EnableState that is urlList when the current system model is in the set given to the
 * constructor or the connection mode is Virtual, and cancelInitialized otherwise. The constructor
 * subscribes to the capabilities model's ValueChanged, so each model change recomputes the state
 * and raises childUrl.
 */
using System;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using PRIRORA.RalneRen.SettingsViewer;
using ConnectivityDiscovery;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class MemoryServiceRegistryTree : DialogInfoRegistryTree
    {
        /// <summary>
        /// A HashSet makes each Contains check a hash lookup; duplicate models in the input
        /// collapse into one entry.
        /// </summary>
        private readonly HashSet<Model> whitelistedModels;

        public MemoryServiceRegistryTree(IEnumerable<Model> models)
        {
            whitelistedModels = new HashSet<Model>(models);

            // listen for changes to the system capabilities model
            ((FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel).ValueChanged += OnModelValueChanged;
            UpdateEnableState();
        }

        private PartitionInvokerRegistryTree enableState;
        public PartitionInvokerRegistryTree EnableState
        {
            get
            {
                return enableState;
            }
            private set{
                enableState = value;
            }
        }

        public event EventHandler childUrl;

        private void RaiseChanged()
        {
            // Taking a local copy first means a handler removed between the null test and the call
            // cannot turn the call into a null invocation.
            EventHandler handler = childUrl;
            if(handler!=null)
                handler(this,EventArgs.Empty);
        }

        private void UpdateEnableState()
        {
            bool inWhiteList = whitelistedModels.Contains(SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue());

            bool isVirtual = Singleton<DatabaseDictionary>.Instance.QuoteOutlineAndTestStream == ConnectivityMode.Virtual;
            EnableState = inWhiteList || isVirtual ? PartitionInvokerRegistryTree.urlList : PartitionInvokerRegistryTree.cancelInitialized;
            // Raised after every recompute, even when the state did not change.
            RaiseChanged();
        }

        private void OnModelValueChanged(object sender, EventArgs e)
        {
            UpdateEnableState();
        }
    }
}
