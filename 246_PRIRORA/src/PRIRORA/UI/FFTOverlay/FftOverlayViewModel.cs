using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.UI.FFTOverlay
{
    /// <summary>
    /// The FFT overlay on an EQ's display: its select switch ("FFTOverlaySelect") and its offset
    /// ("FFTOverlayOffset"), the functions the console's FFT overlay block keeps per path. It loads
    /// into the EQ's own scope.
    /// </summary>
    public class FftOverlayViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public FftOverlayViewModel()
        {
            AddChildren(
                Select = new LedSwitchAssignerControlViewModel(),
                Offset = new RealAssignerControlViewModel()
            );
        }

        public LedSwitchAssignerControlViewModel Select { get; private set; }

        public RealAssignerControlViewModel Offset { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Select, "FFTOverlaySelect" },
                { Offset, "FFTOverlayOffset" }
            });
        }
    }
}
