using System.Linq;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Overrides the base behaviour to create input parameters that are instances of the transient
    /// <see cref="CompensatedGainDeviceParameter"/> type.
    /// </summary>
    /// <threadsafety static="true" instance="true"/>
    public sealed class CompensatedGainParameterFactory : ParameterFactory
    {
        internal CompensatedGainParameterFactory()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            // Only the first decibel range behaviour is used. When none is present, both the range
            // and the initial value are null.
            var decibelRangeAttribute =
                behaviours.OfType<DecibelRangeAttribute>().FirstOrDefault();
            var decibelRange = decibelRangeAttribute != null ? decibelRangeAttribute.BuildRange() : null;
            float? initialValue = decibelRangeAttribute != null ? decibelRangeAttribute.InitialValue : null;
            return new CompensatedGainDeviceParameter(context, decibelRange, initialValue);
        }
    }
}
