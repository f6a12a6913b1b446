/*
 * Links the gain-compensation reset switch of a device to the boolean parameters of its analogue
 * input channels. The set of parameter ids is built once, from the AnalogueInputParameterId
 * entries whose GainCompensationResetterAttribute is not null. GenerateGainCompensationResetter
 * filters each channel's accessible parameters by that set and hands the matches to the
 * ResetGainCompensation parameter.
 */
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
  internal static class Extensions
  {
    private static readonly AnalogueInputParameterId[] AnalogueInputParameterIdsThatAreGainCompensated
      = AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, GainCompensationResetterAttribute>()
                        .Where(p => p.Value != null)
                        .Select(p => p.Key)
                        .ToArray();

    public static void GenerateGainCompensationResetter<T>(this T source)
      where T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
    {
      var targetParameters = source.DanteDeviceIO
                                   .OfType<AudioChannel<AnalogueInputParameterId>>()
                                   .SelectMany(a => a.AccessibleParameters.WhereParameterIdInInCollection(AnalogueInputParameterIdsThatAreGainCompensated))
                                   .OfType<BoolDeviceParameter<bool>>()
                                   .ToArray();

      source
        .GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.ResetGainCompensation)
        .RegisterSwitchParameters(targetParameters);
    }
  }
}
