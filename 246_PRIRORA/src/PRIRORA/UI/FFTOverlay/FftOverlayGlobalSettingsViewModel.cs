using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.UI.FFTOverlay
{
    /// <summary>
    /// The console-wide FFT overlay settings of the front panel's data root: the overlay's global
    /// enable ("FftGlobalEnable") and its following of the selected path ("FftFollowSelectedPath"),
    /// the surface controls the group creator gives the "FftOverlayEnable" and
    /// "FftOverlayFollowSelectedOn" functions. It loads into the root's scope.
    /// </summary>
    public class FftOverlayGlobalSettingsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public FftOverlayGlobalSettingsViewModel()
        {
            AddChildren(
                GlobalEnable = new LedSwitchAssignerControlViewModel(),
                FollowSelectedPath = new LedSwitchAssignerControlViewModel()
            );
        }

        public LedSwitchAssignerControlViewModel GlobalEnable { get; private set; }

        public LedSwitchAssignerControlViewModel FollowSelectedPath { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { GlobalEnable, "FftGlobalEnable" },
                { FollowSelectedPath, "FftFollowSelectedPath" }
            });
        }
    }
}
