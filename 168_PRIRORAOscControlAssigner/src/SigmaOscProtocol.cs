/*
 * Describes the Sigma OSC protocol: fixed default name and ports, all read-only, parameters always
 * echoed and no custom addresses. PreconfigureOscAddressSettings adds one fader and two toggles
 * under one channel prefix, all sent as float data.
 */
using PRIRORA.NetworkTypes.OSC;

namespace PRIRORA.OscControl.Assigner
{
    public class SigmaOscProtocol : IOscProtocol
    {
        private const string AddressPrefix = "/privolin/sigma/channels";

        /// <summary>
        /// Fader and mute both use index 0 under different parameter types; mute and solo are
        /// toggles 0 and 1.
        /// </summary>
        public static readonly DeviceParameterId FaderParameterId = new DeviceParameterId(ParameterType.Real, 0);
        public static readonly DeviceParameterId MuteParameterId = new DeviceParameterId(ParameterType.ToggleSwitch, 0);
        public static readonly DeviceParameterId SoloParameterId = new DeviceParameterId(ParameterType.ToggleSwitch, 1);

        public string DefaultName { get; } = "Sigma";
        public int? DefaultIncomingPort { get; } = 9000;
        public int? DefaultHostRxPort { get; } = 7000;

        public bool IncomingPortIsReadonly { get; } = true;
        public bool HostRxPortIsReadonly { get; } = true;
        public bool DeviceNameIsReadonly { get; } = true;

        public ParameterEchoBehaviour ParameterEchoBehaviour => ParameterEchoBehaviour.Always;

        public OscDeviceType DeviceType => OscDeviceType.Sigma;

        /// <summary>
        /// Has no initializer, so it is false.
        /// </summary>
        public bool CustomAddressesAllowed { get; }

        public void PreconfigureOscAddressSettings(OscDeviceSettings oscDeviceSettings)
        {
            // The fader is given the range 0 to 1023 and mute and solo 0 to 1; each address ends
            // in a wildcard segment.
            oscDeviceSettings.AddParameterSettings(FaderParameterId, OscDataType.FloatData, AddressPrefix + "/fader/*", 0, 1023);
            oscDeviceSettings.AddParameterSettings(MuteParameterId, OscDataType.FloatData, AddressPrefix + "/cut/1/*", 0, 1);
            oscDeviceSettings.AddParameterSettings(SoloParameterId, OscDataType.FloatData, AddressPrefix + "/solo/1/*", 0, 1);
        }
    }
}
