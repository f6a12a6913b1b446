/*
 * Builds a CompensatingTrimGainDeviceParameter from the behaviours attached to a parameter. The
 * first DecibelRangeAttribute found supplies both the decibel range and the initial value, and the
 * first ISpecifiesGainCompensationNullOffset annotation supplies the default null offset. When
 * either is absent, the matching arguments fall back to null or to zero.
 */
using System.Linq;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Overrides the base behaviour to create input parameters that are instances of the transient
    /// <see cref="CompensatingTrimGainDeviceParameter"/> type.
    /// </summary>
    /// <threadsafety static="true" instance="true"/>
    public sealed class CompensatingTrimGainParameterFactory : ParameterFactory
    {
        internal CompensatingTrimGainParameterFactory()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            // Only the first matching attribute is used; without one, both the range and the
            // initial value stay null and are passed on as null.
            var decibelRangeAttribute = behaviours.OfType<DecibelRangeAttribute>().FirstOrDefault();
            var decibelRange = decibelRangeAttribute != null ? decibelRangeAttribute.BuildRange() : null;
            float? initialValue = decibelRangeAttribute != null ? decibelRangeAttribute.InitialValue : null;

            var gainCompensationNullOffsetAnnotation =
                behaviours.OfType<ISpecifiesGainCompensationNullOffset>().FirstOrDefault();
            // Zero is kept when no behaviour supplies the annotation; if several do, only the
            // first one's DefaultNullOffset is taken.
            var nullOffset = 0f;
            if (gainCompensationNullOffsetAnnotation != null)
            {
                nullOffset = gainCompensationNullOffsetAnnotation.DefaultNullOffset;
            }

            return new CompensatingTrimGainDeviceParameter(context, decibelRange, initialValue, nullOffset);
        }
    }
}
