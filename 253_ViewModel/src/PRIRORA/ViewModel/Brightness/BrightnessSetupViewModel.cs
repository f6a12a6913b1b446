using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Brightness
{
    /// <summary>
    /// Brightness setup: the default brightness of the screens, the surface and the lights, each
    /// with its preset recall and store switches, built in the setup page's scope under the control
    /// names the front panel's surface lists.
    /// </summary>
    public sealed class BrightnessSetupViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public BrightnessSetupViewModel()
        {
            AddChildren(
                DefaultScreenBrightness = new RealAssignerControlViewModel(),
                ScreenBrightnessPresetRecall = new LedSwitchAssignerControlViewModel(),
                ScreenBrightnessPresetStore = new LedSwitchAssignerControlViewModel(),
                DefaultSurfaceBrightness = new RealAssignerControlViewModel(),
                SurfaceBrightnessPresetRecall = new LedSwitchAssignerControlViewModel(),
                SurfaceBrightnessPresetStore = new LedSwitchAssignerControlViewModel(),
                DefaultLightsBrightness = new RealAssignerControlViewModel(),
                LightsBrightnessPresetRecall = new LedSwitchAssignerControlViewModel(),
                LightsBrightnessPresetStore = new LedSwitchAssignerControlViewModel());
        }

        public RealAssignerControlViewModel DefaultScreenBrightness { get; private set; }
        public LedSwitchAssignerControlViewModel ScreenBrightnessPresetRecall { get; private set; }
        public LedSwitchAssignerControlViewModel ScreenBrightnessPresetStore { get; private set; }

        public RealAssignerControlViewModel DefaultSurfaceBrightness { get; private set; }
        public LedSwitchAssignerControlViewModel SurfaceBrightnessPresetRecall { get; private set; }
        public LedSwitchAssignerControlViewModel SurfaceBrightnessPresetStore { get; private set; }

        public RealAssignerControlViewModel DefaultLightsBrightness { get; private set; }
        public LedSwitchAssignerControlViewModel LightsBrightnessPresetRecall { get; private set; }
        public LedSwitchAssignerControlViewModel LightsBrightnessPresetStore { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { DefaultScreenBrightness, "DefaultScreenBrightness" },
                { ScreenBrightnessPresetRecall, "ScreenBrightnessPresetRecall" },
                { ScreenBrightnessPresetStore, "ScreenBrightnessPresetStore" },
                { DefaultSurfaceBrightness, "DefaultSurfaceBrightness" },
                { SurfaceBrightnessPresetRecall, "SurfaceBrightnessPresetRecall" },
                { SurfaceBrightnessPresetStore, "SurfaceBrightnessPresetStore" },
                { DefaultLightsBrightness, "DefaultLightsBrightness" },
                { LightsBrightnessPresetRecall, "LightsBrightnessPresetRecall" },
                { LightsBrightnessPresetStore, "LightsBrightnessPresetStore" },
            });
        }
    }
}
