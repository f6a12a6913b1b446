using System.Collections.Generic;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A delay shown as time or as distance: the delay value and its units, bound as "Delay" and
    /// "TimeDistanceUnits" under the caller's scope ("DelayTimeCtrl." or "DelayDistanceCtrl.").
    /// </summary>
    public class TimeDistanceViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public TimeDistanceViewModel()
        {
            AddChildren(Delay = new RealAssignerControlViewModel(),
                        TimeDistanceUnits = new RealAssignerControlViewModel());
        }

        public RealAssignerControlViewModel Delay { get; private set; }

        public RealAssignerControlViewModel TimeDistanceUnits { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { Delay, "Delay" },
                    { TimeDistanceUnits, "TimeDistanceUnits" }
                });
        }
    }
}
