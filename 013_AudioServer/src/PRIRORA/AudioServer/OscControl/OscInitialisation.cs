/*
 * Starts OSC support by initialising the OscInitialiser and then reading each remaining
 * singleton's Instance, in the listed order, so that it gets created. The device settings manager
 * is created before the IP monitor and the availability functions, whose constructors call into
 * it.
 */
namespace PRIRORA.AudioServer.OscControl
{
    using PRIRORA.OscControl.Assigner;

    using PRIRORA.UtilsLib;

    using global::AudioServer;

    using PRIRORA.AudioServer.OscControl.Project;

    public static class OscInitialisation
    {
        public static void Initialise()
        {
            Singleton<OscInitialiser>.Instance.Initialise();
            _ = Singleton<OscDeviceSettingsManager>.Instance;
            _ = Singleton<OscLocalIpAddressMonitor>.Instance;
            _ = Singleton<StubContext>.Instance;
            _ = Singleton<OscDevicesSettingsProjectHandler>.Instance;
            _ = Singleton<OscDeviceAvailabilityByPathRegularityFunctions>.Instance;
            _ = Singleton<LisaProjectLoadFinishedHandler>.Instance;
        }
    }
}
