using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.TempestDante.IODevice.Control
{
    /// <summary>
    ///     Device parameter that when applied, triggers gain
    ///     compensation configuration to be reset for the host device.
    /// </summary>
    /// <typeparam name="TParameterId">The device type-specific parameter identifier type.</typeparam>
    public sealed class ResetGainCompensationDeviceParameter<TParameterId> : ResetGainCompensationDeviceParameter
        where TParameterId : struct
    {
        /// <summary>
        ///     Create a new <see cref="ResetGainCompensationDeviceParameter{TParameterId}"/>.
        /// </summary>
        /// <param name="context">Device parameter context (e.g. owning device, name and value setter).</param>
        /// <param name="gainCompensationResetSpecification">
        ///     Device driver- and device-specific knowledge about which parameters are involved in configuring
        ///     gain compensation and their default null-offsets. 
        /// </param>
        public ResetGainCompensationDeviceParameter(
            ParameterContext context,
            ISpecifiesGainCompensationConfiguration<TParameterId> gainCompensationResetSpecification)
            : base(context)
        {
            // The specification supplies the parameter ids and the default null-offset that both
            // property getters and DefaultOffset read.
            gainCompensationSpecification = gainCompensationResetSpecification;
            Name = context.Name;
        }

        /// <summary>
        /// This is null when the host does not expose parameters by id of this TParameterId type,
        /// and both getters then return null.
        /// </summary>
        private IHostsAccessibleDeviceParameters<TParameterId> AccessibleParameters
            => Host as IHostsAccessibleDeviceParameters<TParameterId>;

        /// <inheritdoc />
        protected override DecibelValueDeviceParameter CompensatedGainParameter
        {
            get
            {
                IHostsAccessibleDeviceParameters<TParameterId> parameters =
                    AccessibleParameters;
                if (parameters == null)
                    return null;

                // The as cast yields null when the id maps to a parameter that is not a decibel
                // parameter.
                return parameters.ParametersById[gainCompensationSpecification
                    .CompensatedGainParameterId] as DecibelValueDeviceParameter;
            }
        }

        /// <inheritdoc />
        protected override DecibelValueDeviceParameter CompensationPointParameter
        {
            get
            {
                IHostsAccessibleDeviceParameters<TParameterId> parameters =
                    AccessibleParameters;
                if (parameters == null)
                    return null;

                // This has the same null result as the compensated gain lookup when the parameter
                // has another type.
                return parameters.ParametersById[gainCompensationSpecification
                    .CompensationPointParameterId] as DecibelValueDeviceParameter;
            }
        }

        /// <inheritdoc />
        protected override float DefaultOffset =>
            gainCompensationSpecification.DefaultNullOffset;

        private readonly ISpecifiesGainCompensationConfiguration<TParameterId>
            gainCompensationSpecification;
    }
}
