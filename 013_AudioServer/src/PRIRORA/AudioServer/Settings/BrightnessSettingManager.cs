/*
 * Init creates the surface, lights and screen brightness functions for each surface number of the
 * local and then the remote automated-surface ranges. The objects are not kept here; only what
 * their constructors register remains.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Settings
{
    public class BrightnessSettingManager : Singleton<BrightnessSettingManager>
    {
        public void Init()
        {
            FindConfig(AssignerRegularity.PerLocalAutomatedSurface);
            FindConfig(AssignerRegularity.PerRemoteAutomatedSurface);
        }

        private void FindConfig(AssignerRegularity nameToken)
        {
            for (int i = nameToken.Min(); i <= nameToken.Max(); i++)
            {
                var brightness = new RealValueEventArgs(25.0);
                // Brightness functions, Meters.
                var surfaceFunction = new BrightnessFunction("SurfaceBrightness", nameToken, i, 0, brightness, new[]{"Brt", "Surface Brightness"});
                // Lights and screen share one 50.0 initial value object, while surface uses its
                // own 25.0.
                brightness = new RealValueEventArgs(50.0);
                var lightsFunction = new BrightnessFunction("LightsBrightness", nameToken, i, 0, brightness, new[]{"Brt", "Lights Brightness"});
                var screenFunction = new BrightnessFunction("ScreenBrightness", nameToken, i, 0, brightness, new[] { "Brt", "Screen Brightness" });
            }
        }
    }
}
