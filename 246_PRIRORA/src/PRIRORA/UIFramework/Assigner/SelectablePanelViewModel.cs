using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A panel that can be the selected one: its select switches (SelectableViewControls, by
    /// control name) load through LoadSelectionComponents, and DidBecomeSelected is raised when one
    /// of them lights.
    /// </summary>
    public class SelectablePanelViewModel : ContainerViewModel
    {
        private Dictionary<string, LedSwitchAssignerControlViewModel> selectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>();

        /// <summary>
        /// The regularity of the panel's own scope, which the panels set from their constructor.
        /// </summary>
        protected AssignerRegularity m_rootRegularity;

        public Dictionary<string, LedSwitchAssignerControlViewModel> SelectableViewControls
        {
            get { return selectableViewControls; }
            protected set
            {
                foreach (var control in selectableViewControls.Values)
                    control.BoolLedStateChanged -= OnSelectControlLedChanged;
                selectableViewControls = value;
                foreach (var control in selectableViewControls.Values)
                    control.BoolLedStateChanged += OnSelectControlLedChanged;
            }
        }

        public event EventHandler DidBecomeSelected;

        public void LoadSelectionComponents(AssignerScope assignerScope)
        {
            foreach (var control in SelectableViewControls)
                control.Value.BuildAssignerControl(assignerScope, control.Key);
        }

        private void OnSelectControlLedChanged(object sender, EventArgs e)
        {
            if (((LedSwitchAssignerControlViewModel)sender).BoolLedState)
                DidBecomeSelected?.Invoke(this, EventArgs.Empty);
        }
    }
}
