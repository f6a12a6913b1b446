/*
 * Describes the Spacemap OSC protocol and registers its parameter addresses. Ids are grouped by
 * parameter type: six real values, eight toggle switches and six string parameters, each numbered
 * from 0 within its type. The incoming port is editable while name and host receive port are
 * fixed, no custom addresses are allowed and parameters are never echoed.
 * PreconfigureOscAddressSettings maps every id to an address under the console prefix, except the
 * update request, which has its own address.
 */
using System;
using PRIRORA.NetworkTypes.OSC;

namespace PRIRORA.OscControl.Assigner
{
    public class SpacemapOscProtocol : IOscProtocol
    {
        /// <summary>
        /// Prefix for every registered address here except the update request.
        /// </summary>
        private const string AddressPrefix = "/Console";

        /// <summary>
        /// Ids pair a type with an index, so the same index appears once per type group, e.g. index
        /// 0 is mix level, mix snapshot and channel name.
        /// </summary>
        public static readonly DeviceParameterId MixLevelParameterId = new DeviceParameterId(ParameterType.Real, 0);
        public static readonly DeviceParameterId XPositionParameterId = new DeviceParameterId(ParameterType.Real, 1);
        public static readonly DeviceParameterId YPositionParameterId = new DeviceParameterId(ParameterType.Real, 2);
        public static readonly DeviceParameterId CrossFadeParameterId = new DeviceParameterId(ParameterType.Real, 3);
        public static readonly DeviceParameterId SpreadParameterId = new DeviceParameterId(ParameterType.Real, 4);
        public static readonly DeviceParameterId RateParameterId = new DeviceParameterId(ParameterType.Real, 5);

        /// <summary>
        /// The three snapshot ids are toggle switches, yet they are registered with integer data
        /// and a 900 to 3000 range.
        /// </summary>
        public static readonly DeviceParameterId MixSnapshotParameterId = new DeviceParameterId(ParameterType.ToggleSwitch, 0);
        public static readonly DeviceParameterId ChannelSnapshotParameterId = new DeviceParameterId(ParameterType.ToggleSwitch, 1);
        public static readonly DeviceParameterId SystemSnapshotParameterId = new DeviceParameterId(ParameterType.ToggleSwitch, 2);
        /// <summary>
        /// Touch ids are toggle switches sent as integers from 0 to 1.
        /// </summary>
        public static readonly DeviceParameterId XyTouchParameterId = new DeviceParameterId(ParameterType.ToggleSwitch, 3);
        public static readonly DeviceParameterId CrossfadeTouchParameterId = new DeviceParameterId(ParameterType.ToggleSwitch, 4);
        public static readonly DeviceParameterId SpreadTouchParameterId = new DeviceParameterId(ParameterType.ToggleSwitch, 5);
        public static readonly DeviceParameterId RateTouchParameterId = new DeviceParameterId(ParameterType.ToggleSwitch, 6);
        public static readonly DeviceParameterId MixLevelTouchParameterId = new DeviceParameterId(ParameterType.ToggleSwitch, 7);

        public static readonly DeviceParameterId ChannelNameParameterId = new DeviceParameterId(ParameterType.StringParameter, 0);
        public static readonly DeviceParameterId SpacemapANameParameterId = new DeviceParameterId(ParameterType.StringParameter, 1);
        public static readonly DeviceParameterId SpacemapBNameParameterId = new DeviceParameterId(ParameterType.StringParameter, 2);
        public static readonly DeviceParameterId TrajectoryNameParameterId = new DeviceParameterId(ParameterType.StringParameter, 3);
        public static readonly DeviceParameterId TrajectoryStatusParameterId = new DeviceParameterId(ParameterType.StringParameter, 4);

        /// <summary>
        /// SpacemapUpdateRequester sends its text command on this id, which is registered like the
        /// other string ids.
        /// </summary>
        public static readonly DeviceParameterId RequestUpdateParameterId = new DeviceParameterId(ParameterType.StringParameter, 5);

        public OscDeviceType DeviceType => OscDeviceType.Spacemap;

        /// <summary>
        /// Default incoming port; unlike the Sigma protocol it can be edited.
        /// </summary>
        public int? DefaultIncomingPort => 4001;

        public int? DefaultHostRxPort => 38033;

        public bool IncomingPortIsReadonly => false;

        public bool HostRxPortIsReadonly => true;

        public bool DeviceNameIsReadonly => true;

        public bool CustomAddressesAllowed => false;

        public string DefaultName => @"Spacemap Go";

        /// <summary>
        /// Never echoed, whereas the Sigma protocol echoes always.
        /// </summary>
        public ParameterEchoBehaviour ParameterEchoBehaviour => ParameterEchoBehaviour.Never;

        public void PreconfigureOscAddressSettings(OscDeviceSettings oscDeviceSettings)
        {
            oscDeviceSettings.AddParameterSettings(MixLevelParameterId, OscDataType.FloatData, AddressPrefix + "/mix/level", -90f, 10);
            // X and Y share the range -1000 to 1000.
            oscDeviceSettings.AddParameterSettings(XPositionParameterId, OscDataType.FloatData, AddressPrefix + "/*/x",
                -1000, 1000);
            oscDeviceSettings.AddParameterSettings(YPositionParameterId, OscDataType.FloatData, AddressPrefix + "/*/y",
                -1000, 1000);
            // Crossfade runs symmetrically from -100 to 100, spread from 0 to 100, and rate is the
            // narrowest at -0.1 to 0.1.
            oscDeviceSettings.AddParameterSettings(CrossFadeParameterId, OscDataType.FloatData, AddressPrefix + "/*/crossfade",
                -100, 100);
            oscDeviceSettings.AddParameterSettings(SpreadParameterId, OscDataType.FloatData, AddressPrefix + "/*/spread",
                0, 100);
            oscDeviceSettings.AddParameterSettings(RateParameterId, OscDataType.FloatData, AddressPrefix + "/*/rate",
                -0.1f, 0.1f);

            // Snapshot recalls take integers bounded by 900 and 3000, each on a fixed address with
            // no wildcard.
            oscDeviceSettings.AddParameterSettings(MixSnapshotParameterId, OscDataType.IntegerData, AddressPrefix + "/recall/mix",
                900, 3000);
            oscDeviceSettings.AddParameterSettings(ChannelSnapshotParameterId, OscDataType.IntegerData, AddressPrefix + "/recall/channel",
                900, 3000);
            oscDeviceSettings.AddParameterSettings(SystemSnapshotParameterId, OscDataType.IntegerData, AddressPrefix + "/recall/system",
                900, 3000);
            oscDeviceSettings.AddParameterSettings(XyTouchParameterId, OscDataType.IntegerData, AddressPrefix + "/*/xy/touch",
                0, 1);
            oscDeviceSettings.AddParameterSettings(CrossfadeTouchParameterId, OscDataType.IntegerData, AddressPrefix + "/*/crossfade/touch",
                0, 1);
            oscDeviceSettings.AddParameterSettings(SpreadTouchParameterId, OscDataType.IntegerData, AddressPrefix + "/*/spread/touch",
                0, 1);
            oscDeviceSettings.AddParameterSettings(RateTouchParameterId, OscDataType.IntegerData, AddressPrefix + "/*/rate/touch",
                0, 1);
            oscDeviceSettings.AddParameterSettings(MixLevelTouchParameterId, OscDataType.IntegerData, AddressPrefix + "/mix/level/touch",
                0, 1);

            // String parameters are registered with 0 and 0 as bounds.
            oscDeviceSettings.AddParameterSettings(ChannelNameParameterId, OscDataType.StringData, AddressPrefix + "/*/name", 0, 0);
            oscDeviceSettings.AddParameterSettings(SpacemapANameParameterId, OscDataType.StringData, AddressPrefix + "/*/spacemap/A/name", 0, 0);
            oscDeviceSettings.AddParameterSettings(SpacemapBNameParameterId, OscDataType.StringData, AddressPrefix + "/*/spacemap/B/name", 0, 0);
            oscDeviceSettings.AddParameterSettings(TrajectoryNameParameterId, OscDataType.StringData, AddressPrefix + "/*/trajectory/name", 0, 0);
            oscDeviceSettings.AddParameterSettings(TrajectoryStatusParameterId, OscDataType.StringData, AddressPrefix + "/*/trajectory/status", 0, 0);
            // This address lies outside the console prefix and has no wildcard.
            oscDeviceSettings.AddParameterSettings(RequestUpdateParameterId, OscDataType.StringData, @"/doascii", 0, 0);
        }
    }
}
