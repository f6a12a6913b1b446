using System.Linq;

using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Extension helpers shared by the stage box drivers.
    /// </summary>
    internal static class StreamStreamEditorSerializer
    {
        #region Constructors

        /// <summary>
        /// All ids from <see cref="AnalogueInputParameterId"/> that have a
        /// <see cref="GainCompensationResetterAttribute"/>.
        /// </summary>
        private static readonly AnalogueInputParameterId[] compensatedInputIds =
            AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, GainCompensationResetterAttribute>()
                .Where(entry => entry.Value != null)
                .Select(entry => entry.Key)
                .ToArray();
        #endregion

        /// <summary>
        /// Registered the relevant switch parameters for those inputs with a <see cref="GainCompensationResetterAttribute"/>.
        /// (right now, those are the analog inputs only)
        /// </summary>
        /// <typeparam name="T">Paremeterized to aid testing</typeparam>
        /// <param name="device">Device on which analogue gain compenation devices are registered.</param>
        public static void ReplaceBuilder<T>(this T device) where T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            // Get the registered parameter.
            // Tell it the parameters to be associated with.
            device.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.DisarmGainCompensationComponents)
                .RegisterSwitchParameters(device.DanteDeviceIO.OfType<AudioInputChannel<AnalogueInputParameterId>>()
                    .SelectMany(channel =>
                      from id in compensatedInputIds
                      from s in channel.GetSourceParametersIdentifiedUsing(id)
                      where (s is BoolDeviceParameter<bool>)
                      select (BoolDeviceParameter<bool>)s).ToArray());
        }
    }
}
