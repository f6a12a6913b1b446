/*
 * Offers an extension that registers every boolean parameter of a device's analogue input channels
 * on its stage box controls switch parameter. It also holds a lookup of input parameter IDs
 * computed once from enum attributes.
 */
using System.Linq;

using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice.Parameter;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;


namespace PRIRORA.DanteStageBox.Driver
{
    internal static class StageBoxControls
    {
        /// <summary>
        /// The switch parameter is looked up by ID, and every BoolDeviceParameter of every analogue
        /// input channel is gathered into one array for registration.
        /// </summary>
        public static void RegisterStageBoxControls<TDevice>(this TDevice device)
            where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            device.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.stageboxControls)
                .RegisterSwitchParameters(
                device.DanteDeviceIO.OfType<AudioInputChannel<AnalogueInputParameterId>>().
                    SelectMany(channel => channel.AccessibleDeviceParameters.OfType<BoolDeviceParameter<bool>>()).ToArray());
        }
        /// <summary>
        /// Keeps only the enum entries whose GainCompensationResetter attribute value is not null,
        /// and collects their keys once when the type initialises.
        /// </summary>
        private static readonly AnalogueInputParameterId[] gainCompensationResetParameters =
            AttributeHelpers.
                GetFromEnumEntries<AnalogueInputParameterId, GainCompensationResetterAttribute>().
                Where(entry => entry.Value != null).Select(entry => entry.Key).ToArray();
    }
}
