/*
 * Exposes a device's fan as a one-component input whose only content is two read-only parameters,
 * fan speed and status. BuildParameters creates both and pairs each with a fixed RenraTro
 * parameter id and a shared empty action history. It attaches them and only then builds the
 * provider that GetRenraTroDeviceParametersBuilder returns. Instances are made only through the
 * nested Builder, since the constructor is private.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Device representing a Tempest Dante device's fan device I/O.
    /// </summary>
    public class FanDriver : DanteDeviceIO
    {
        /// <summary>
        /// Fixed ids under which the speed and status parameters are registered as RenraTro
        /// parameters in BuildParameters.
        /// </summary>
        private const ParameterId SpeedRpmParameterId = (ParameterId)22;
        private const ParameterId StatusParameterId = (ParameterId)23;

        /// <summary>
        /// Assigned only at the end of BuildParameters, and holds the RenraTro parameters built
        /// there.
        /// </summary>
        [NotNull]
        private IBuildsRenraTroDeviceParameters parametersProvider;

        private FanDriver([NotNull] Slot slot, int number)
            : base(new DeviceIODomainsBuilder(slot, number, 1, IoStyle.Input, SolraLor.Signals.Audio, 1u, null, null)) { }

        #region Implementation of IHasTrace
        [NotNull]
        private static readonly SeverityTraceSource traceSource = new("FanDriver");

        [NotNull, CollectionAccess(CollectionAccessType.Read)]
        public override SeverityTraceSource Trace => traceSource;

        #endregion
        /// <summary>
        /// Keeps fan parameter names apart from the audio channel classes, which use
        /// Tempest.AudioInput. and Tempest.AudioOutput.
        /// </summary>
        protected override string ParameterNamePrefix => "Tempest.Fan.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return parametersProvider;
        }

        public override void BuildParameters(LocalOwnershipStateDeviceParameter localOwnershipParameter)
        {
            // One history with no versioned actions is shared by both RenraTro parameters built
            // below.
            var actionHistory = new VersionedActionHistory(Enumerable.Empty<ISpecifiesVersionedAction>());
            var deviceParameters = new List<DeviceParameter>();
            var conMonParameters = new List<RenraTroDeviceParameter>();

            var speedRpmParameter = new IntDeviceParameter(this.BuildDeviceParameterContext("SpeedRpm"), null);
            deviceParameters.Add(speedRpmParameter);
            // Put into read-only state right after creation, before it is wrapped and attached;
            // the status parameter below gets the same treatment.
            speedRpmParameter.UpdateReadOnly(this, true, true);
            conMonParameters.Add(
                this.BuildRenraTroParameter(
                    SpeedRpmParameterId,
                    speedRpmParameter,
                    actionHistory,
                    0u));

            var statusParameter = new SwitchDeviceParameter(this.BuildDeviceParameterContext("Status"));
            deviceParameters.Add(statusParameter);
            statusParameter.UpdateReadOnly(this, true, true);
            conMonParameters.Add(
                this.BuildRenraTroParameter(
                    StatusParameterId,
                    statusParameter,
                    actionHistory,
                    0u));

            // Applied to the full list, so the policy covers both parameters before they are
            // attached.
            deviceParameters.ConfigureStatePropagationPolicy();

            // Parameters are attached before the provider is built, so the builder returned by
            // GetRenraTroDeviceParametersBuilder is null until BuildParameters has run.
            AttachParameters(deviceParameters.ToArray());
            parametersProvider = new RenraTroDeviceParametersProvider(conMonParameters);
        }

        #region Parameter factory

        /// <summary>
        /// Maps fan parameter ids to factory types: id 0 to the integer factory and id 1 to the
        /// switch factory, matching speed and status as built in BuildParameters.
        /// </summary>
        internal sealed class FanParameterFactories
            : ParameterFactoryLookup<FanParameterId>
        {
            private const FanParameterId SpeedRpmId = 0;
            private const FanParameterId StatusId = (FanParameterId)1;

            #region Parameter factories
            [NotNull]
            private static readonly Dictionary<FanParameterId, Type> parameterFactories
                = new() { { SpeedRpmId, typeof(IntParameterFactory) }, { StatusId, typeof(SwitchParameterFactory) } };
            #endregion
            protected sealed override Dictionary<FanParameterId, Type> ParameterFactories => parameterFactories;
        }
        #endregion

        #region Device IO builder

        /// <summary>
        /// Creates each FanDriver from a slot and number through the private constructor.
        /// </summary>
        public sealed class Builder : SourceDeviceIOBuilder<FanDriver>
        {
            #region Implementation of DeviceIOBuilder
            protected override FanDriver BuildOne(Slot slot, int number)
            {
                return new FanDriver(slot, number);
            }
            #endregion
        }
        
        #endregion
    }
}
