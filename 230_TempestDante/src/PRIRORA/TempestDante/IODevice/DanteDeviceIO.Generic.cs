using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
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
    /// Provides common implementation for access of device parameters.
    /// </summary>
    [SuppressMessage("ReSharper", "StaticMemberInAttributedClass.Global", Justification =
         "Required for 'composition root'. Rules of static usage apply")]
    public abstract class DanteDeviceIO<TParameterId> : DanteDeviceIO, IHostsAccessibleDeviceParameters<TParameterId>, ISnapshottable
        where TParameterId : struct
    {
        /// <summary>
        /// Protected c'tor.
        /// </summary>
        /// <param name="domainsProvider">
        /// Provides the Dante domain in which to configure this instance.
        /// </param>
        protected DanteDeviceIO(IProvidesChannelDomains domainsProvider) : base(domainsProvider)
        {
            PriroraAssert.Assert(domainsProvider != null);

            // Parameters must exist before ordering, configuring and attaching below.
            this.ParametersById = ParameterRangeBuilder.Instance.BuildParameters<TParameterId>(this);

            DeviceParameter SelectParameter(KeyValuePair<TParameterId, DeviceParameter> entry) => entry.Value;

            // Nulls are filtered because the built collection may hold no parameter for some IDs.
            DeviceParameter[] parametersOrderedForStateRecall = this.ParametersById
                .OrderForSnapshotRecall()
                .Select(SelectParameter)
                .WhereNotNull()
                .ToArray();

            // Propagation policy is set before attaching, so attached parameters already follow
            // it.
            parametersOrderedForStateRecall.ConfigureStatePropagationPolicy();

            AttachParameters(parametersOrderedForStateRecall);

            // Raised inside the constructor, so subscribers added after construction see only
            // DeviceParametersReady being true and never the event.
            NotifyForParametersReady();
        }

        /// <summary>
        /// Provides a value indicating whether all parameters have been attached and
        /// subscriptions have been made to them.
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

        /// <summary>
        /// Provides the parameters of this instance, indexed by parameter ID.
        /// </summary>
        public EnumeratedParametersCollection<TParameterId> ParametersById { get; }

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
            // Visits parameters in snapshot-recall order, the same order used for attaching and
            // recall, so actions that depend on each other run in a consistent sequence.
            foreach (DeviceParameter deviceParameter in this.ParametersById
                .OrderForSnapshotRecall()
                .Select(entry => entry.Value)
                .WhereNotNull()
                .Where(predicate))
            {
                actionToPerform(deviceParameter);
            }
        }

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
        public TDeviceParameter GetDeviceParameter<TDeviceParameter>(TParameterId parameterId)
            where TDeviceParameter : DeviceParameter
            => this.ParametersById.TryGetValueOrDefault(parameterId) as TDeviceParameter;

        /// <summary>
        /// Provides all parameters of this instance which derive from the specified
        /// <typeparamref name="TDeviceParameter"/>.
        /// </summary>
        /// <typeparam name="TDeviceParameter">Any subclass of <see
        /// cref="DeviceParameter"/>
        /// .</typeparam>
        [Pure]
        [NotNull]
        [LinqTunnel]
        public override IEnumerable<TDeviceParameter> GetDeviceParametersOfType<TDeviceParameter>()
            => this.ParametersById.Values.OfType<TDeviceParameter>();

        /// <summary>
        /// Provides the channel number of this instance in terms relevant to
        /// <i>V</i>PRIRORA-ConMon.
        /// </summary>
        /// <remarks>
        /// The <i>V</i>PRIRORA-<i>Con</i>sole <i>Mon</i>itoring component appends the
        /// available channel number to
        /// the prefix when providing read responses to PRIRORA-ConMon. This is relevant to
        /// add context of which mixer channel a specific parameter change belongs
        /// to.
        /// </remarks>
        public virtual UInt16 RenraTroComponentsChannelNumber => Number;

        /// <summary>
        /// Builds references to device parameters to be used for mapping
        /// <i>V</i>PRIRORA-ConMon values and responsibility source attribution.
        /// </summary>
        [NotNull]
        [Pure]
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
            => new RenraTroDeviceChannelParametersBuilder<TParameterId>(
                this.ParametersById,
                RenraTroComponentsChannelNumber,
                OwnershipDomainId);

        /// <summary>
        /// Provides the ids of the parameters of this instance and their current states.
        /// </summary>
        [NotNull]
        [Pure]
        public Dictionary<object, object> TakeSnapshot()
            => this.ParametersById.TakeSnapshotOfParameterStates();

        /// <summary>
        /// Applies previously taken <paramref name="snapshot"/> by recalling parameter values.
        /// </summary>
        /// <param name="snapshot">A snapshot to apply to this object.</param>
        public bool ApplySnapshot(Snapshot snapshot)
            => this.ParametersById.OrderForSnapshotRecall().ApplySnapshot(snapshot);
    }
}
