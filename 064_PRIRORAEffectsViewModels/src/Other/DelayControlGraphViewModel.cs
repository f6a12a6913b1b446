/*
 * Builds a small delay panel: a selectable real-valued delay control with its label, plus a
 * delay-in switch and an LED. The constructor creates and stores each child, and LoadInScope
 * passes the same four instances to the assigner scope keyed by name.
 */
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.Effects.ViewModels.Other
{
    public class DelayControlGraphViewModel :
        ContainerViewModel, ILoadsInAssignerScope
    {
        public DelayControlGraphViewModel()
        {
            base.AddChildren(new UIFramework.ViewModel[]
            {
                Delay = new SelectableRealAssignerControlData(),
                DelayLabel = new LabelDisplayViewModel(),
                DelayIn = new LedSwitchAssignerControlViewModel(),
                DelayInLed = new LedAssignerControlViewModel()
            });
        }

        public SelectableRealAssignerControlData Delay { get; private set; }
        public LabelDisplayViewModel DelayLabel { get; private set; }
        public LedSwitchAssignerControlViewModel DelayIn { get; private set; }
        public LedAssignerControlViewModel DelayInLed { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Delay, "DelayThumb" },
                { DelayLabel, "DelayLabel" },
                { DelayIn, "DelayIn" },
                { DelayInLed, "DelayInLed" }
            });
        }
    }
}
