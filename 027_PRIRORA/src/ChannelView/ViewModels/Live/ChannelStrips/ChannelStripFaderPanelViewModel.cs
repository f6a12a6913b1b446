/*
 * Holds the view models for one channel strip's fader panel. These are labels for the panel name,
 * gain value, dim value and fader button, a selectable gain control, LED switches for reset,
 * talkback, solo, mute and selection, and a real-valued talkback dim control. The constructor
 * creates every control once. LoadInScope then binds them by name inside an assigner scope, so it
 * must run after construction has filled the properties.
 */
namespace ChannelView.ViewModels.Live.ChannelStrips
{
    using System.Collections.Generic;
    using PRIRORA.UIFramework.Assigner;

    public class ChannelStripFaderPanelViewModel : SelectablePanelViewModel, ILoadsInAssignerScope
    {
        public ChannelStripFaderPanelViewModel()
        {
            // The selection LED is created inline, so the same instance is both stored under the
            // "FaderSelected" key and exposed through Selected. It is not among the controls
            // passed to BuildAssignerControls in LoadInScope.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>()
            {
                {"FaderSelected", (Selected = new LedSwitchAssignerControlViewModel())}
            };
            PanelName = new LabelDisplayViewModel();
            FaderGainValue = new LabelDisplayViewModel();
            FaderGain = new SelectableRealAssignerControlData();
            DimValue = new LabelDisplayViewModel();
            FaderButtonLabel = new LabelDisplayViewModel();
            ResetButton = new LedSwitchAssignerControlViewModel();
            TalkBack = new LedSwitchAssignerControlViewModel();
            Solo = new LedSwitchAssignerControlViewModel();
            Mute = new LedSwitchAssignerControlViewModel();
            TalkbackDim = new RealAssignerControlViewModel();
        }

        public LedSwitchAssignerControlViewModel Selected
        {
            get;
            private set;
        }

        public LabelDisplayViewModel PanelName
        {
            get;
            private set;
        }

        public LabelDisplayViewModel FaderGainValue
        {
            get;
            private set;
        }

        public SelectableRealAssignerControlData FaderGain
        {
            get;
            private set;
        }

        public LabelDisplayViewModel DimValue
        {
            get;
            private set;
        }

        public LabelDisplayViewModel FaderButtonLabel
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel ResetButton
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel TalkBack
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel Solo
        {
            get;
            private set;
        }

        public LedSwitchAssignerControlViewModel Mute
        {
            get;
            private set;
        }

        public RealAssignerControlViewModel TalkbackDim
        {
            get;
            private set;
        }

        /// <summary>
        /// Binds each control under the scope extended with "FaderPanel.". The dictionary keys, not
        /// the property names, are the names used: FaderGainValue is registered as "GainValue" and
        /// FaderGain as "Gain". Every control must already exist, which the constructor guarantees.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.Extend("FaderPanel.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
            {
                { FaderButtonLabel, "FaderButtonLabel" },
                { PanelName, "PanelName" },
                { FaderGainValue, "GainValue" },
                { FaderGain, "Gain" },
                { ResetButton, "ResetButton" },
                { TalkBack, "TalkBack" },
                { Solo, "Solo" },
                { Mute, "Mute" },
                { TalkbackDim, "TalkbackDim" },
                { DimValue, "DimValue" },
            });
        }
    }
}
