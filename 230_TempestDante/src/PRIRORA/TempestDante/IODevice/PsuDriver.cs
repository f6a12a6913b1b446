using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Device;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.WelveZo;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// PSU device built as a single input with one audio signal, exposing only a read-only Status
    /// switch.
    /// </summary>
    public class PsuDriver : DanteDeviceIO
    {
        /// <summary>
        /// The trace category.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(nameof(PsuDriver));

        /// <summary>
        /// Device Parameters (keyed by parameter identifier).
        /// </summary>
        private EnumeratedParametersCollection<PsuParameterId> parametersById;

        /// <summary>
        /// Builder of Device parameters for use in the construction
        /// of <see cref="RenraTroDeviceParametersProvider"/> object.
        /// </summary>
        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        /// <summary>
        /// Initializes a new instance of the <see cref="PsuDriver"/> class.
        /// </summary>
        /// <param name="forOwningSlot">The Slot within which this Device is being built.</param>
        /// <param name="number">The number.</param>
        private PsuDriver(Slot forOwningSlot, int number)
            : base(new DeviceIODomainsBuilder(forOwningSlot, number, 1, IoStyle.Input, Signals.Audio, 1u, null, null))
        {
        }

        /// <summary>
        /// Gets the <see cref="SeverityTraceSource" /> for tracing debug information.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }

        /// <summary>
        ///     Gets the <see cref="DeviceParameter"/> objects by identifier.
        /// </summary>
        /// <value>The parameters by identifier.</value>
        public EnumeratedParametersCollection<PsuParameterId> ParametersById
        {
            get { return this.parametersById; }

            private set { this.parametersById = value; }
        }

        /// <summary>
        /// Lookup a <see cref="DeviceParameter"/> object by its parameter identifier.
        /// </summary>
        /// <typeparam name="TDeviceParameter">
        /// The type of <see cref="DeviceParameter"/> object.
        /// </typeparam>
        /// <param name="parameterId">
        /// The parameter id to match against.
        /// </param>
        /// <returns>
        /// The <see cref="DeviceParameter"/>; or <see langword="null"/>.
        /// </returns>
        public TDeviceParameter GetDeviceParameter<TDeviceParameter>(PsuParameterId parameterId)
            where TDeviceParameter : DeviceParameter
        {
            // Returns null both before BuildParameters has run and when the stored parameter is
            // not of the requested type.
            return this.ParametersById?.TryGetValueOrDefault(parameterId, null) as TDeviceParameter;
        }

        /// <summary>
        /// Gets the name prefix for parameters of this device.
        /// </summary>
        protected override string ParameterNamePrefix
        {
            get
            {
                return "Tempest.Psu.";
            }
        }

        /// <summary>
        /// Gets the <see cref="IBuildsRenraTroDeviceParameters"/> object.
        /// </summary>
        /// <returns>
        /// The object or <see langword="null"/>.
        /// </returns>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            // Null until BuildParameters has been called.
            return this.renraTroParametersBuilder;
        }

        /// <summary>
        /// Builds the parameters.
        /// </summary>
        /// <param name="localOwnershipParameter">
        /// The Local OwnershipManipulator State parameter.
        /// </param>
        public override void BuildParameters(LocalOwnershipStateDeviceParameter localOwnershipParameter)
        {
            // The version history is empty, so no versioned actions apply to these parameters.
            var versionHistory = new VersionedActionHistory(Enumerable.Empty<ISpecifiesVersionedAction>());
            var parameters = new List<DeviceParameter>();
            var renraTroParameters = new List<RenraTroDeviceParameter>();

            //
            // General
            //
            var status = new SwitchDeviceParameter(this.BuildDeviceParameterContext("Status"), false);
            parameters.Add(status);

            // The device itself is the source that marks Status read-only, so it cannot be set
            // through the parameter.
            status.UpdateReadOnly(this, true, true);

            // The ConMon parameter is built from the shared ParameterId.PsuStatus together with the
            // switch, using 0 as its final argument.
            renraTroParameters.Add(this.BuildRenraTroParameter(ParameterId.PsuStatus, status, versionHistory, 0u));

            // The propagation policy must be configured before the parameters are attached to the
            // device.
            DanteIoDeviceParameterExtensions.ConfigureStatePropagationPolicy(parameters);

            // Associate the parameters with the Device
            this.AttachParameters(parameters.ToArray());

            // Published last so that the builder only appears once every ConMon parameter has been
            // added.
            this.renraTroParametersBuilder = new RenraTroDeviceParametersProvider(renraTroParameters);
        }

        /// <summary>
        /// Parameter factory lookup.
        /// </summary>
        internal sealed class PsuParameterFactoryLookup : ParameterFactoryLookup<PsuParameterId>
        {
            /// <summary>
            /// Mapping from ID to parameter factory type.
            /// </summary>
			private static readonly Dictionary<PsuParameterId, System.Type> parameterFactories = new Dictionary<PsuParameterId, System.Type>()
            {
                { PsuParameterId.Status, typeof(SwitchParameterFactory) }
            };

            /// <summary>
            /// Gets the parameters factories.
            /// </summary>
            protected override Dictionary<PsuParameterId, System.Type> ParameterFactories
            {
                get
                {
                    // The Status entry here must agree with the SwitchDeviceParameter type that
                    // BuildParameters creates.
                    return parameterFactories;
                }
            }
        }

        /// <summary>
        /// <see cref="SourceDeviceIOBuilder{T}"/>.
        /// </summary>
        public sealed class Builder : SourceDeviceIOBuilder<PsuDriver>
        {
            /// <summary>
            /// Constructs the source device object common to all device types.
            /// </summary>
            /// <param name="slot">Constructed in.</param>
            /// <param name="number">Device number.</param>
            /// <returns>The constructed source device.</returns>
            protected override PsuDriver BuildOne(Slot slot, int number)
            {
                return new PsuDriver(slot, number);
            }
        }
    }
}
