/*
 * Wires the gain-compensation switches of a device's analogue input channels into one multi-switch
 * parameter.
 */
using System.Linq;

using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.DanteStageBox.Driver
{
    static partial class ResourceSerializer
    {
        /// <summary>
        /// Computed once at type initialisation and holds the analogue input ids whose enum entry
        /// carries a GainCompensationResetterAttribute.
        /// </summary>
        static readonly AnalogueInputParameterId[] gainCompensationResetterIds =
            (from entry in AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, GainCompensationResetterAttribute>()
            where entry.Value != null
            select entry.Key).ToArray();

        public static void RegisterGainCompensationSwitches<TDevice>(this TDevice device)
            where TDevice : IHostsDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            // Collects the device's analogue-input audio channels and flattens what CheckAction
            // yields for each into one array. It then registers that array on the port-start
            // multi-switch parameter in a single call.
            device.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.PortStartIdEsiSyncAndFramerState)
            .RegisterSwitchParameters(
                device.DanteDeviceIO.OfType<AudioChannel<AnalogueInputParameterId>>()
                .SelectMany(CheckAction<TDevice>)
                .ToArray()
                );
        }
    }
}
