/*
 * Tracks an enable state that depends on the current model and the connectivity mode, and notifies
 * subscribers each time it is recomputed. The constructor copies the models into a set, subscribes
 * to model changes on the capabilities viewer and computes the first state. Each later change
 * reruns UpdateState, which raises the event even when the state is unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class DialogEventArgs : ConfigDesigner
    {
        private readonly HashSet<Model> models;
        private XmlFileResolver enableState;

        public DialogEventArgs(IEnumerable<Model> nextPropStore)
        {
            models = new HashSet<Model>(nextPropStore);
            ((FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel).ValueChanged += OnModelChanged;
            UpdateState();

        }

        public XmlFileResolver EnableState
        {
            get { return enableState; }
            private set { enableState = value; }
        }

        EventHandler stateChanged;
        /// <summary>
        /// Add and remove take no lock: each retries until CompareExchange finds the field
        /// unchanged since it was read, so a concurrent subscription is not lost.
        /// </summary>
        public event EventHandler wrapperDisposed
        {
            add
            {
                EventHandler xchg,arg;
                do
                {
                    arg = stateChanged;
                    xchg = arg + value;
                    xchg = Interlocked.CompareExchange(ref stateChanged, xchg, arg);
                }
                while ((object) xchg != arg);
            }
            remove
            {
                EventHandler xchg, arg;
                do
                {
                    arg = stateChanged;
                    xchg = arg - value;
                    xchg = Interlocked.CompareExchange(ref stateChanged, xchg, arg);
                }
                while ((object)xchg != arg);
            }
        }

        private void RaiseStateChanged()
        {
            // A local copy means a concurrent removal cannot null the field between the check and
            // the call.
            var e = stateChanged;
            if (e != null)
            {
                e(this, EventArgs.Empty);
            }
        }

        private void UpdateState()
        {
            bool isListedModel = models.Contains(SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue());
            bool isRemoteUi = Singleton<ConnectivityDiscovery.StreamStack>.Instance.HideDevice == ConnectivityMode.RemoteUi;
            // A listed model or remote UI mode selects nextPropStore, and every other case selects
            // syncObjectCache.
            EnableState = (isListedModel || isRemoteUi) ? XmlFileResolver.nextPropStore : XmlFileResolver.syncObjectCache;
            RaiseStateChanged();
        }

        private void OnModelChanged(object sender, EventArgs e)
        {
            UpdateState();
        }
    }
}
