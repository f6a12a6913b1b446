/*
 * Registers a command named BuildDefaultDevices whose callback ignores its arguments and asks the
 * OSC device settings manager to rebuild device settings, passing null as the data.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner
{
    internal static class BuildDefaultDevicesCmd
    {
        public static Cmd Cmd { get; } = new Cmd("BuildDefaultDevices",
            "Adds a set of default devices to the system. This overwrites any OSC devices and their settings that are currently registered.",
            Callback);

        private static void Callback(UserArgumentValues args)
        {
            OscDeviceSettingsManager.Instance.BuildOscDevicesSettingsFromData(null);
        }
    }
}
