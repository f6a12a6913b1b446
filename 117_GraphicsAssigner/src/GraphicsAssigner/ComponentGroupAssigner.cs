/*
 * Provides objects that report a group-assignment enable state. ViewSettings keeps the state fixed
 * at construction and exposes it through two shared instances. SystemModelGroupAssignerDisabler
 * recomputes its state whenever the capabilities viewer's current model changes: it is Enabled
 * only when that model is in the set given to its constructor.
 */
using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;

namespace GraphicsAssigner
{
    public class ViewSettings : IHasGroupAssignmentEnableState
    {
        private GroupAssignerEnableState enableState;

        /// <summary>
        /// Only the two static instances are built here, one per GroupAssignerEnableState state.
        /// </summary>
        public ViewSettings(GroupAssignerEnableState state) { EnableState = state; }

        public static readonly ViewSettings queryID = new ViewSettings(GroupAssignerEnableState.Enabled);
        public static readonly ViewSettings activeFont = new ViewSettings(GroupAssignerEnableState.Disabled);

        public GroupAssignerEnableState EnableState
        {
            get { return enableState; }
            private set { enableState = value; }
        }
        /// <summary>
        /// Add and remove do nothing, so handlers are dropped and never called; the state cannot
        /// change after construction anyway.
        /// </summary>
        public event System.EventHandler EnableStateChanged { add { } remove { } }
    }

    public class SystemModelGroupAssignerDisabler : IHasGroupAssignmentEnableState
    {
        /// <summary>
        /// Copied from the constructor argument, so later changes to that sequence have no effect,
        /// and duplicate models collapse into one entry.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<Model> supportedModels;

        private GroupAssignerEnableState enableState;
        public GroupAssignerEnableState EnableState
        {
            get { return enableState; }
            private set { enableState = value; }
        }

        public SystemModelGroupAssignerDisabler(IEnumerable<Model> models)
        {
            supportedModels = new System.Collections.Generic.HashSet<Model>(models);
            ((FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel).ValueChanged += OnModelChanged;
            // Runs after subscribing so the initial state matches the current model; no
            // EnableStateChanged handler can be attached yet, so this first raise reaches nobody.
            UpdateEnableState();
        }

        public event EventHandler EnableStateChanged;

        private void RaiseEnableStateChanged()
        {
            var handler = EnableStateChanged;
			handler?.Invoke( this, EventArgs.Empty);
        }

        private void UpdateEnableState()
        {
            EnableState = supportedModels.Contains(SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue()) ? GroupAssignerEnableState.Enabled : GroupAssignerEnableState.Disabled;
            // The event is raised on every recomputation, even when the state is the same as
            // before.
            RaiseEnableStateChanged();
        }
        private void OnModelChanged(object sender, System.EventArgs e)
        {
            UpdateEnableState();
        }
    }
}
