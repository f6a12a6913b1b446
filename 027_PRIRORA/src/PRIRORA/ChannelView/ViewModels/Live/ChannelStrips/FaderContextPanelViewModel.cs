/*
 * Holds the fader context panel's display labels for two solo values, gain and dim, and LED
 * controls for mute and talkback; none are passed to AddChildren. LoadInScope binds the six
 * controls on the scope returned by Extend with "FaderContextControl.", each under its own
 * property name.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ChannelView.ViewModels.Live.ChannelStrips
{
    public class FaderContextPanelViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public FaderContextPanelViewModel()
        {
            Solo1Value = new LabelDisplayViewModel();
            Solo2Value = new LabelDisplayViewModel();
            GainValue = new LabelDisplayViewModel();
            DimValue = new LabelDisplayViewModel();
            Mute = new LedAssignerControlViewModel();
            TalkBack = new LedAssignerControlViewModel();
        }

        public LedSwitchAssignerControlViewModel Selected { get; private set; }
        public LabelDisplayViewModel Solo1Value { get; private set; }
        public LabelDisplayViewModel Solo2Value { get; private set; }
        public LabelDisplayViewModel GainValue { get; private set; }
        public LabelDisplayViewModel DimValue { get; private set; }
        public LedAssignerControlViewModel Mute { get; private set; }
        public LedAssignerControlViewModel TalkBack { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each control is a distinct instance created in the constructor, so the dictionary
            // keys never collide; Selected is not among them.
            assignerScope.Extend("FaderContextControl.").BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                    {
                        {Solo1Value, "Solo1Value"},
                        {Solo2Value, "Solo2Value"},
                        {GainValue, "GainValue"},
                        {DimValue, "DimValue"},
                        {Mute, "Mute"},
                        {TalkBack, "TalkBack"}
                    });
        }
    }
}
