namespace PRIRORA.DanteStageBox.Driver
{
    using System;
    using System.Linq;

    using PRIRORA.DanteStageBox;
    using PRIRORA.DanteStageBox.Annotations;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.TempestDante.IODevice;

    using PRIRORA.TempestDante.IODevice.Control;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides helper methods for analogue input gain compensation
    /// </summary>
    internal static class ReferenceType
    {
        /// <summary>
        /// The analogue input parameter IDs which reset gain compensation
        /// </summary>
        private static readonly AnalogueInputParameterId[] CompensationResetterParameterIds = AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, GainCompensationResetterAttribute>().Where(attrPair => attrPair.Value != null).Select(attrPair => attrPair.Key).ToArray();

        /// <summary>
        /// Registers the analogue input gain compensation bool device parameters.
        /// </summary>
        /// <typeparam name="T">Type of device host</typeparam>
        /// <param name="danteDevice">The dante device.</param>
        public static void JoinDirectory<T>(this T danteDevice) where T : IHostsDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            // Every resetter parameter on every analogue input channel is linked to the
            // device-level CompensationResetter switch. For example, 16 channels with 2 resetter
            // IDs gives 32 switches.
            danteDevice.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.CompensationResetter).RegisterSwitchParameters(danteDevice.DanteDeviceIO.OfType<AudioChannel<AnalogueInputParameterId>>().SelectMany(
                channel => CompensationResetterParameterIds.Select(parameterId => channel.GetDeviceParameter<BoolDeviceParameter<bool>>(parameterId))).ToArray());
        }
    }
}
