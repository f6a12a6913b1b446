using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Base class for devices which provide device parameters identified by
    /// enumeration values.
    /// </summary>
    /// <typeparam name="TDeviceParameterId">
    /// The <see cref="Enum"/>eration type of the device parameter IDs.
    /// </typeparam>
    public abstract class DanteDeviceDriver<TDeviceParameterId>
        : DanteDeviceDriver, IHostsAccessibleDeviceParameters<TDeviceParameterId>, IHostsDeviceParameters
        where TDeviceParameterId : struct
    {
        /// <summary>
        /// Backing field for the <see cref="ParametersById"/> property.
        /// </summary>
        private readonly EnumeratedParametersCollection<TDeviceParameterId> parametersById;

        /// <summary>
        /// Initializes a new instance of the <see cref="DanteDeviceDriver{TDeviceParameterId}"/> class.
        /// </summary>
        /// <param name="host">
        /// Provides the entity hosting this device.
        /// </param>
        /// <param name="indexOnHost">
        /// Specifies the index of this device on the specified <paramref name="host"/>.
        /// </param>
        protected DanteDeviceDriver(IHostsDevices host, UInt16 indexOnHost) : base(host, indexOnHost)
        {
            PriroraAssert.Assert(host != null, "host != null");

            this.parametersById = ParameterRangeBuilder.Instance.BuildParameters<TDeviceParameterId>(this);

            // Unlike DanteDeviceIO, parameters are not attached here but in AttachDeviceParameters
            // once a network host is given.
            this.parametersById.Values
                .WhereNotNull()
                .ConfigureStatePropagationPolicy();
            // Raised inside the constructor, so only handlers added by a base constructor could
            // receive it; later subscribers must read DeviceParametersReady.
            NotifyForParametersReady();
        }

        /// <summary>
        /// Provides a value indicating whether all parameters have been built and
        /// configured.
        /// </summary>
        public Boolean DeviceParametersReady
        {
            get;
            private set;
        }

        /// <summary>
        /// Raised when <see cref="DeviceParametersReady"/> has been set.
        /// </summary>
        public event EventHandler DeviceParametersReadyChanged;

        /// <summary>
        /// Marks the device parameters of this instance as ready and notifies subscribers.
        /// </summary>
        private void NotifyForParametersReady()
        {
            DeviceParametersReady = true;
            DeviceParametersReadyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        bool IHostsDeviceParameters.CanBeWrittenTo => true;

        /// <inheritdoc />
        Families IHostsDeviceParameters.Family => Families.Device;

        /// <inheritdoc />
        public virtual string ParameterNamePrefix => string.Empty;

        /// <summary>
        /// The maker's devices with enumerated parameters are monitored through the RenraTro
        /// protocol, as <see cref="PriroraDanteDeviceDriver"/> devices are.
        /// </summary>
        public override void BuildConMonDeviceHost() => ConMonDeviceHost = new RenraTroDeviceHost(this);

        protected override PRIRORA.DanteDotNet.ConMon.ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment)
            => environment.Services.Get<PRIRORA.WelveZo.Device.RenraTroMessagingGateway>();

        /// <inheritdoc />
        public virtual string ParameterNameSuffix => string.Empty;

        protected override void AttachDeviceParameters(Host netHost)
        {
            // The base attaches its own parameters first, then this type's enumerated ones.
            base.AttachDeviceParameters(netHost);

            // Attached in collection order, not in snapshot-recall order.
            foreach (DeviceParameter parameter in this.ParametersById.Values.WhereNotNull())
            {
                base.AttachParameter(parameter);
            }
        }

        /// <summary>
        /// Index this instance's device parameters by ID.
        /// </summary>
        public EnumeratedParametersCollection<TDeviceParameterId> ParametersById => this.parametersById;

        /// <summary>
        /// Retrieves the device parameter of this instance, identified by the specified
        /// <paramref name="parameterId"/>.
        /// </summary>
        /// <param name="parameterId">
        /// ID of the parameter object which to retrieve, typically belonging to an
        /// enumeration <typeparamref name="TDeviceParameter"/> portion.
        /// </param>
        /// <typeparam name="TDeviceParameter">
        /// A type inheriting <see cref="DeviceParameter"/>.
        /// </typeparam>
        public TDeviceParameter GetDeviceParameter<TDeviceParameter>(TDeviceParameterId parameterId)
            where TDeviceParameter : DeviceParameter
            => this.parametersById.TryGetValueOrDefault(parameterId) as TDeviceParameter;

        /// <summary>
        /// Provides all parameters of this instance which derive from the specified
        /// <typeparamref name="TDeviceParameter"/>.
        /// </summary>
        /// <typeparam name="TDeviceParameter">
        /// Any subclass of <see cref="DeviceParameter"/>.
        /// </typeparam>
        [Pure]
        [NotNull]
        [LinqTunnel]
        public override IEnumerable<TDeviceParameter> GetDeviceParametersOfType<TDeviceParameter>()
            => this.parametersById.Values
                .OfType<TDeviceParameter>();

        /// <summary>
        /// Invokes the specified <paramref name="actionToPerform"/> on all device
        /// parameters of this instance which match the specified <paramref name="predicate"/>.
        /// </summary>
        /// <param name="actionToPerform">
        /// The action to invoke on each parameter which matches the predicate.
        /// </param>
        /// <param name="predicate">
        /// Determines the subset of parameters of this instance on which to perform the
        /// specified <paramref name="actionToPerform"/>.
        /// </param>
        public void PerformActionOnDeviceParameters(
            Action<DeviceParameter> actionToPerform,
            Func<DeviceParameter, Boolean> predicate)
        {
            DeviceParameter SelectParameter(KeyValuePair<TDeviceParameterId, DeviceParameter> entry) => entry.Value;

            foreach (DeviceParameter deviceParameter in this.parametersById
                .OrderForSnapshotRecall()
                .Select(SelectParameter)
                .WhereNotNull()
                .Where(predicate))
            {
                actionToPerform(deviceParameter);
            }
        }

        /// <summary>
        /// Builds references to device parameters to be used for mapping
        /// <i>V</i>PRIRORA-ConMon values and responsibility source attribution.
        /// </summary>
        [NotNull]
        [Pure]
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
            => new RenraTroDeviceParametersBuilder<TDeviceParameterId>(this.parametersById);

        /// <summary>
        /// Updates the <b>read-only</b> properties of affected device parameters based on
        /// the <see cref="IsOnline"/> property.
        /// </summary>
        private void UpdatePerCservIsOnlineReadOnly()
        {
            // Collects compensated gains of this driver and of every audio input so one online
            // change updates them all.
            var compensatedGains = new List<CompensatedGainDeviceParameter>();

            compensatedGains.AddRange(
                this.GetDeviceParametersOfType<CompensatedGainDeviceParameter>());

            // Without an audio sub-host only the driver's own gain parameters are updated.
            DeviceIOCollection audioSubHost = GetDeviceIOCollection(SubHostId.Audio);

            if (audioSubHost != null)
            {
                // The Cast throws if an audio input is not a DanteDeviceIO.
                foreach (DanteDeviceIO childDevice in audioSubHost.Inputs
                    .Cast<DanteDeviceIO>())
                {
                    compensatedGains.AddRange(
                        childDevice.GetDeviceParametersOfType<CompensatedGainDeviceParameter>());
                }
            }

            // The nameof(IsOnline) reason key keeps this state apart from other read-only reasons,
            // such as mic mode; gains become read-only while offline.
            compensatedGains.ForEach(tunable => tunable.UpdateReadOnly(nameof(IsOnline), !IsOnline, true));
        }

        protected override void HandleBuiltAndRegisteredIO()
        {
            base.HandleBuiltAndRegisteredIO();

            // Run once all IO is built and registered so that child inputs exist when their gains
            // are set from the current online state.
            this.UpdatePerCservIsOnlineReadOnly();
        }

        /// <inheritdoc />
        protected override void HandleIsOnlineChanged() => this.UpdatePerCservIsOnlineReadOnly();

        /// <summary>
        /// Provides a snapshot of the device parameters which reside directly on this
        /// instance.
        /// </summary>
        /// <returns>
        /// <see cref="DeviceParameter.Name"/>s of the parameters and their
        /// associated current value
        /// instances.
        /// </returns>
        [NotNull]
        [Pure]
        public override Snapshot TakeSnapshotOfDeviceParameters() =>
            this.parametersById.TakeSnapshotOfParameters();

        /// <summary>
        /// Applies the parameter values contained in the specified
        /// <paramref name="snapshot"/> to
        /// the device parameters directly contained by this instance.
        /// </summary>
        /// <param name="snapshot">The snapshot to apply.</param>
        protected override void ApplySnapshotToDeviceParameters(Snapshot snapshot)
            => this.parametersById.OrderForSnapshotRecall().ApplySnapshot(snapshot);
    }
}
