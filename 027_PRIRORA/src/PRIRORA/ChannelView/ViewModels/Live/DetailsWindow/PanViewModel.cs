/*
 * Backs the panner section of the channel details window: the pan display, channel number, name
 * and format labels, an LFE-only feed switch and a reset switch. Load binds them in one
 * per-console scope. The display and labels go under the "Pan." prefix, the LFE switch gets no
 * prefix and reset goes under "PanCenter.". Selecting the panel makes the Panner section available
 * in the path presets.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Presets;
using System.Collections.Generic;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    public class PanViewModel : SelectablePanelViewModel
    {
        private readonly PathPresetsViewModel m_PathPresets;
        private readonly LedSwitchAssignerControlViewModel m_SelectedLedSwitch;
        private readonly PannerVm m_PanDisplayViewModels;

        /// <summary>
        /// This class never writes the three labels itself; Load only builds their assigner
        /// controls.
        /// </summary>
        private readonly LabelDisplayViewModel m_ChannelNoDynamicState;
        private readonly LabelDisplayViewModel m_ChannelNameDynamicState;
        private readonly LabelDisplayViewModel m_ChannelFormatDynamicState;

        private readonly LedSwitchAssignerControlViewModel m_PanFeedLfeOnlyLedSwitch;
        private readonly LedSwitchAssignerControlViewModel m_ResetLedSwitch;

        public PanViewModel(PathPresetsViewModel presets)
        {
            m_PathPresets = presets;
            // The selection switch is created inline, so the dictionary value and the Selected
            // property are the same instance.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>{{ "PannerSelected", m_SelectedLedSwitch = new LedSwitchAssignerControlViewModel()}};
            AddChildren(m_PanDisplayViewModels = new PannerVm(),
                        m_ChannelFormatDynamicState = new LabelDisplayViewModel(),
                        m_ChannelNoDynamicState = new LabelDisplayViewModel(),
                        m_ChannelNameDynamicState = new LabelDisplayViewModel(),
                        m_PanFeedLfeOnlyLedSwitch = new LedSwitchAssignerControlViewModel(),
                        m_ResetLedSwitch = new LedSwitchAssignerControlViewModel()
                );

            Selected.BoolLedStateChanged += HandleSelectedBoolLedStateChanged;
        }

        public LedSwitchAssignerControlViewModel Selected
        {
            get { return m_SelectedLedSwitch; }
        }

        public PannerVm PanDisplay
        {
            get { return m_PanDisplayViewModels; }
        }

        public LabelDisplayViewModel ChannelNumber
        {
            get { return m_ChannelNoDynamicState; }
        }

        public LabelDisplayViewModel ChannelName
        {
            get { return m_ChannelNameDynamicState; }
        }

        public LabelDisplayViewModel ChannelFormat
        {
            get { return m_ChannelFormatDynamicState; }
        }

        public LedSwitchAssignerControlViewModel PanFeedLfeOnly
        {
            get { return m_PanFeedLfeOnlyLedSwitch; }
        }

        public LedSwitchAssignerControlViewModel Reset
        {
            get { return m_ResetLedSwitch; }
        }

        private void HandleSelectedBoolLedStateChanged(object sender, EventArgs e)
        {
            // Only the switch turning on has an effect; it then offers the Panner section,
            // labelled with PresetUISectionEx.FullDisplayName, instead of clearing the whole path
            // as the other detail panels do.
            if (!Selected.BoolLedState)
                return;

            m_PathPresets.SetAvailableSection(PresetUISection.Panner, PresetUISectionEx.FullDisplayName(PresetUISection.Panner));
        }

        public override void Load()
        {
            base.Load();

            using (var assignerScope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 1,
                Index = 0
            })
            {
                // Extend("Pan.") is called twice, giving the display and the labels separate
                // extended scopes with the same prefix.
                PanDisplay.LoadInScope(assignerScope.Extend("Pan."));
                assignerScope.Extend("Pan.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                        {
                            {ChannelFormat, "ChannelFormat"},
                            {ChannelNumber, "ChannelNo"},
                            {ChannelName, "ChannelName"}
                        }
                );
                // PanFeedLfeOnly is built in the root scope, so its name gets no "Pan." prefix.
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                        {
                            {PanFeedLfeOnly, "PanFeedLfeOnly"}
                        }
                );
                // Reset goes under the "PanCenter." prefix rather than "Pan.".
                assignerScope.Extend("PanCenter.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                        {
                            {Reset, "Reset"}
                        }
                );
            }
        }
    }
}
