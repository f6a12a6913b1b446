/*
 * Driver for a single temperature-sensor IO that owns two integer parameters: a read-only current
 * reading and a read-only overheat threshold. It reports overheating when the reading reaches the
 * threshold. BuildParameters must run before the parameters, the RenraTro parameter builder or
 * IsOverHeating are used, because until then the fields are null. Only the reading is mapped to a
 * RenraTro parameter, so only it is held by the provider. The nested Builder creates one driver
 * per slot and number, and the nested lookup maps both parameter ids to the integer factory.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.WelveZo;
using PRIRORA.Severity;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.Control;
using System.Linq;
using System.Diagnostics;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.TempestDante.IODevice
{
    public class TemperatureSensorDriver
        : DanteDeviceIO
    {
        /// <summary>
        /// Null until BuildParameters runs, so GetRenraTroDeviceParametersBuilder returns null
        /// before then.
        /// </summary>
        IBuildsRenraTroDeviceParameters m_renraTroDeviceParametersProvider;
        IntDeviceParameter m_valueInCelciusParameter;
        IntDeviceParameter m_overheatThresholdInCelsiusParameter;
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("TemperatureSensorDriver");

        public TemperatureSensorDriver(Slot slot, int number)
            : base(
            new DeviceIODomainsBuilder(slot, number, 1, IoStyle.Input, Signals.Audio, 1, null, null))
        {
        }

        public override SeverityTraceSource Trace
        {
            get { return TraceSource; }
        }

        public IntDeviceParameter ValueInCelciusParameter
        {
            get { return m_valueInCelciusParameter; }
        }

        protected override string ParameterNamePrefix
        {
            get { return "Tempest.Temp."; }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return m_renraTroDeviceParametersProvider;
        }

        public override void BuildParameters(LocalOwnershipStateDeviceParameter localOwnershipParameter)
        {
            // An empty action history is given to the single RenraTro mapping built below.
            var actionHistory = new VersionedActionHistory(Enumerable.Empty<ISpecifiesVersionedAction>());
            List<DeviceParameter> addedParameters = new List<DeviceParameter>();
            var renraTroParameters = new List<RenraTroDeviceParameter>();

            // The reading is built with no preset values, made read-only, and given the only
            // RenraTro mapping, under ParameterId.Temperature.
            m_valueInCelciusParameter = new IntDeviceParameter(this.BuildDeviceParameterContext("ValueInCelsius"), null, null);
            addedParameters.Add(m_valueInCelciusParameter);
            m_valueInCelciusParameter.UpdateReadOnly(this, true, true);
            renraTroParameters.Add(this.BuildRenraTroParameter(
                ParameterId.Temperature,
                m_valueInCelciusParameter,
                actionHistory,
                0));

            // The threshold is built with { 72 } and 72 and made read-only. As built,
            // IsOverHeating therefore compares the reading with 72.
            m_overheatThresholdInCelsiusParameter = new IntDeviceParameter(this.BuildDeviceParameterContext("OverHeatThresholdInCelsius"), new[] { 72 }, 72);
            addedParameters.Add(m_overheatThresholdInCelsiusParameter);
            m_overheatThresholdInCelsiusParameter.UpdateReadOnly(this, true, true);

            // The propagation policy is configured on both parameters before they are attached to
            // this IO.
            addedParameters.ConfigureStatePropagationPolicy();

            AttachParameters(addedParameters.ToArray());

            // The provider is created last, so it only ever receives the completed RenraTro list.
            m_renraTroDeviceParametersProvider = new RenraTroDeviceParametersProvider(renraTroParameters);
        }

        /// <summary>
        /// The assertion catches use of the reading before BuildParameters has created it.
        /// </summary>
        private IntDeviceParameter CurrentValueInCelciusParameter
        {
            get
            {
                var param = m_valueInCelciusParameter;
                PriroraAssert.Assert(param != null);
                return param;
            }
        }

        private IntDeviceParameter CurrentOverheatThresholdInCelsiusParameter
        {
            get
            {
                var param = m_overheatThresholdInCelsiusParameter;
                PriroraAssert.Assert(param != null);
                return param;
            }
        }

        /// <summary>
        /// True when the reading is at or above the threshold. With a threshold of 72, a reading of
        /// 72 gives true and 71 gives false.
        /// </summary>
        public bool IsOverHeating
        {
            get
            {
                return (CurrentValueInCelciusParameter.FormattedValue >=
                        CurrentOverheatThresholdInCelsiusParameter.FormattedValue);
            }
        }

        /// <summary>
        /// Both ids resolve to IntParameterFactory, matching the two IntDeviceParameter instances
        /// this driver builds.
        /// </summary>
        internal sealed class PriroraParameterFactoryLookup : ParameterFactoryLookup<TemperatureSensorParameterId>
        {
            static readonly Dictionary<TemperatureSensorParameterId, Type>
                ConManParameterTypeLookup = new Dictionary<TemperatureSensorParameterId, Type> {
                {TemperatureSensorParameterId.ValueInCelcius, typeof (IntParameterFactory)},
                {TemperatureSensorParameterId.OverHeatThresholdInCelsius, typeof (IntParameterFactory)}
            };

            protected override Dictionary<TemperatureSensorParameterId, Type> ParameterFactories
            {
                get { return ConManParameterTypeLookup; }
            }
        }

        public sealed class Builder : SourceDeviceIOBuilder<TemperatureSensorDriver>
        {
            /// <summary>
            /// Each call yields a new driver without parameters, so BuildParameters still has to
            /// run on it.
            /// </summary>
            protected override TemperatureSensorDriver BuildOne(Slot slot, int number)
            {
                return new TemperatureSensorDriver(slot, number);
            }
        }
    }
}
