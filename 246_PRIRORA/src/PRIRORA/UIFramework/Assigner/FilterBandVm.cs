using System.Collections.Generic;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// The high or low pass filter of the parametric EQ: its select switch, frequency control,
    /// in switch and frequency display. The EQ loads it under "HPF" or "LPF", so the controls are
    /// "HPFSelect", "HPFFrequency", "HPFIn" and "HPFDisplay" (or the LPF ones).
    /// </summary>
    public class FilterBandVm : ContainerViewModel, ILoadsInAssignerScope
    {
        public FilterBandVm()
        {
            AddChildren(
                Select = new LedSwitchAssignerControlViewModel(),
                Frequency = new RealAssignerControlViewModel(),
                In = new LedSwitchAssignerControlViewModel(),
                Display = new LabelDisplayViewModel()
            );
        }

        public LedSwitchAssignerControlViewModel Select { get; private set; }

        public RealAssignerControlViewModel Frequency { get; private set; }

        public LedSwitchAssignerControlViewModel In { get; private set; }

        public LabelDisplayViewModel Display { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Select, "Select" },
                { Frequency, "Frequency" },
                { In, "In" },
                { Display, "Display" }
            });
        }
    }
}
