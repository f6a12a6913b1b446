using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Dynamics
{
    /// <summary>
    /// The rack gate's status meter: the traffic light meter (open, closed or off, from the
    /// gate's status meter function) and its meter-in switch (Enabled: the gate in), loaded in the gate's
    /// scope as "TrafficLightMeter" and "TrafficLightMeterIn".
    /// </summary>
    public class GateMeterViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public GateMeterViewModel()
        {
            AddChildren(
                Meter = new MeterViewModel(),
                Enabled = new LedSwitchAssignerControlViewModel()
            );
        }

        public MeterViewModel Meter { get; private set; }

        public LedSwitchAssignerControlViewModel Enabled { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Meter, "TrafficLightMeter"},
                {Enabled, "TrafficLightMeterIn"}
            });
        }
    }
}
