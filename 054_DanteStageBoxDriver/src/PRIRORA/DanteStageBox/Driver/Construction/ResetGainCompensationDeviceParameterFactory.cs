using System;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.DanteStageBox.Driver.Construction
{
    /// <summary>
    /// Creates a <see cref="ResetGainCompensationDeviceParameter{T}"/>.
    /// </summary>
    public sealed class ResetGainCompensationDeviceParameterFactory : ParameterFactory
    {
        /// <summary>
        /// Builds a <see cref="ResetGainCompensationDeviceParameter{T}"/>.
        /// </summary>
        /// <param name="context">The <see cref="ResetGainCompensationDeviceParameter{T}"/> context.</param>
        /// <param name="behaviours">The behaviours, one of which must be an <see cref="ISpecifiesGainCompensationConfiguration{T}"/>.</param>
        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            // Only the first behaviour that gives a gain compensation configuration for analogue
            // input parameters is used; any later ones are ignored.
            var behaviour = behaviours.OfType<ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId>>().FirstOrDefault();
            if (behaviour==null)
            {
                // With no such behaviour, the reset parameter has nothing to reset, so building it
                // fails at once.
                throw new ArgumentException();
            }
            return new ResetGainCompensationDeviceParameter<AnalogueInputParameterId>(context,behaviour);
        }
    }
}
