/*
 * Builds a reset gain compensation parameter for an analogue input. Build searches the behaviour
 * objects it receives for a gain compensation configuration and passes that configuration, with
 * the parameter context, to the new parameter.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using System;
using System.Linq;

namespace PRIRORA.SB_32_24.Driver.Construction
{
  public sealed class ResetGainCompensationDeviceParameterFactory : ParameterFactory
  {
    public ResetGainCompensationDeviceParameterFactory() : base()
    {
    }

    protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
    {
      // Only the first matching behaviour is used; any further configurations in the array are
      // ignored, and a null array already throws from OfType.
      ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId> compensationConfiguration = Enumerable.OfType<ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId>>(behaviours).FirstOrDefault<ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId>>();
      // The parameter cannot be built without a configuration, so an empty or unmatched behaviours
      // array ends in an ArgumentException with no message.
      if (compensationConfiguration == null)
        throw new ArgumentException();
      return (DeviceParameter) new ResetGainCompensationDeviceParameter<AnalogueInputParameterId>(context, compensationConfiguration);
    }
  }
}
