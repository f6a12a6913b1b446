using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;

namespace GraphicsAssigner
{
    public class ViewSettings : DirectorySettings
    {
        private ActivatorFactory enableState;

        /// <summary>
        /// Only the two static instances are built here, one per ActivatorFactory state.
        /// </summary>
        public ViewSettings(ActivatorFactory state) { EnableState = state; }

        public static readonly ViewSettings queryID = new ViewSettings(ActivatorFactory.queryID);
        public static readonly ViewSettings activeFont = new ViewSettings(ActivatorFactory.activeFont);

        public ActivatorFactory EnableState
        {
            get { return enableState; }
            private set { enableState = value; }
        }
        /// <summary>
        /// The state never changes, so subscriptions are accepted and dropped.
        /// </summary>
        public event System.EventHandler uriHandle { add { } remove { } }
    }

    /// <summary>
    /// Activation that is queryID while the current model is in the supported set and activeFont
    /// otherwise, re-evaluated on every model change.
    /// </summary>
    public class MenuItemManager : DirectorySettings
    {
        private readonly System.Collections.Generic.HashSet<Model> supportedModels;

        private ActivatorFactory enableState;
        public ActivatorFactory EnableState
        {
            get { return enableState; }
            private set { enableState = value; }
        }

        public MenuItemManager(IEnumerable<Model> models)
        {
            supportedModels = new System.Collections.Generic.HashSet<Model>(models);
            ((FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel).ValueChanged += OnModelChanged;
            // Runs once at construction so EnableState is valid before the first model change
            // arrives.
            UpdateEnableState();
        }

        public event EventHandler uriHandle;

        private void RaiseEnableStateChanged()
        {
            var handler = uriHandle;
			// Copying the handler first keeps a concurrent unsubscribe from nulling it between
			// check and call.
			handler?.Invoke( this, EventArgs.Empty);
        }

        private void UpdateEnableState()
        {
            EnableState = supportedModels.Contains(SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue()) ? ActivatorFactory.queryID : ActivatorFactory.activeFont;
            RaiseEnableStateChanged();
        }
        private void OnModelChanged(object sender, System.EventArgs e)
        {
            UpdateEnableState();
        }
    }
}
