using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     A class to provide a few DanteStageBox specific extension methods for driver implementations.
    /// </summary>
    internal static partial class StageBoxDriverExtensions
    {
        /// <summary>
        /// Built once when the type is initialised, from the enum entries that carry
        /// GainCompensationResetterAttribute.
        /// </summary>
        private static readonly AnalogueInputParameterId[] GainCompensationResetterIds = AttributeHelpers
            .GetFromEnumEntries<AnalogueInputParameterId, GainCompensationResetterAttribute>()
            .Where(keyAndValue => keyAndValue.Value != null)
            .Select(keyAndValue => keyAndValue.Key)
            .ToArray();

        public static void RegisterGainCompensationResetters<TDriver>(this TDriver driver)
            where TDriver : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            // Every analogue input channel's resetters are registered on the single
            // GainCompensationReset multi-switch parameter.
            driver.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.ResetAllGainCompensation)
                .RegisterSwitchParameters(driver.DanteDeviceIO
                    .OfType<AudioInputChannel<AnalogueInputParameterId>>()
                    .SelectMany(channel => GetGainCompensationResetters(channel))
                    .ToArray());
        }

        /// <summary>
        /// The gain compensation resetters of one channel (written from the call above, which no
        /// file's piece of this class answered).
        /// </summary>
        private static IEnumerable<BoolDeviceParameter<bool>> GetGainCompensationResetters(AudioInputChannel<AnalogueInputParameterId> channel)
        {
            return GainCompensationResetterIds
                .Select(id => channel.GetDeviceParameter<BoolDeviceParameter<bool>>(id))
                .WhereNotNull();
        }
    }
}
