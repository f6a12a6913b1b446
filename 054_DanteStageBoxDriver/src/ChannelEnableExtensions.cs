namespace PRIRORA.DanteStageBox.Driver
{
    using System.Linq;

    using PRIRORA.DanteStageBox;
    using PRIRORA.DanteStageBox.Annotations;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.UtilsLib;

    using DeviceParameterIdSwitch = PRIRORA.TempestDante.IODevice.IHostsAccessibleDeviceParameters<PRIRORA.DanteStageBox.DeviceParameterId>;

    /// <summary>
    /// Provides functionality to enable DSB channels per channel and assigns
    /// any required analogue gain control per channel.
    /// </summary>
    internal static class ChannelEnableExtensions
    {
        /// <summary>
        /// The analog input paramter change gain compensators.
        /// </summary>
        private static readonly AnalogueInputParameterId[] gainCompensationResetters =
            AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, GainCompensationResetterAttribute>()
                            .Where(item => item.Value != null)
                            .Select(item => item.Key)
                            .ToArray();

        /// <summary>
        /// Registers switch device parameters.
        /// </summary>
        public static void RegisterEnableAllChannels<T>(this T device)
            where T : DeviceParameterIdSwitch, IHostsDanteDeviceIO
        {
            // Every enable entry of every analogue input channel is collected into one switch
            // parameter, so a single setting turns all channels on or off. It needs the device to
            // host the enable-all parameter.
            device.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.EnableAllChannels)
             .RegisterSwitchParameters(
                 device.DanteDeviceIO.OfType<AudioInputChannel<AnalogueInputParameterId>>().SelectMany(item => item.EnableQueue).ToArray());
        }
    }
}
