/*
 * Adapts a list of DeviceParameter controls to a single ConMon component. The constructor copies
 * the parameters, sets their enabled and read-only state, listens for their read-only changes and
 * registers itself as value manager on those that accept one. States received from the device are
 * offered to each parameter in turn, and the first rejection triggers a resync attempt and stops
 * processing. Enablement is recomputed on integration and whenever contractual validity or online
 * state changes. The static extension class derives the ComponentId from whether the host is a
 * driver or an I/O.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Annotations;
using PRIRORA.IODevice;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Implementation of an <c>RenraTroDeviceComponent</c>.
    /// <para/>
    /// The component has a mapping to the device specification form which specifies controls that are used to manipulate value which are displayable to the user and are retrieved from the component. The values provided by these controls are used by the component to provide values which are suitable for sending to the device.
    /// </summary>
    public class RenraTroDeviceParameter : RenraTroDeviceComponent, IConMonValueManager
    {
        /// <summary>
        /// At the Warning level, the Verbose and Information traces below appear only if the level
        /// is raised.
        /// </summary>
        private static readonly TraceSource s_traceSource =
            new SeverityTraceSource("TempestDante.IODevice.RenraTroDeviceParameter", SourceLevels.Warning);

        #region Private Fields

        /// <summary>
        /// A private copy of the constructor argument. Dispose clears it, after which the loops
        /// below iterate nothing.
        /// </summary>
        private readonly List<DeviceParameter> deviceParameters;
        /// <summary>
        /// True when the host state forces the parameters read-only.
        /// SynchroniseIsContractuallyValidChange compares against it to detect a flip.
        /// </summary>
        private bool m_hostStateImposesReadOnly;

        #endregion Private Fields


        #region Constructors

        public RenraTroDeviceParameter(
            ComponentId id,
            IEnumerable<DeviceParameter> deviceParameters,
            VersionedActionHistory versionedActionHistory)
            : base(id, versionedActionHistory)
        {
            PriroraAssert.Assert(id != null);
            PriroraAssert.Assert(deviceParameters != null);
            PriroraAssert.Assert(versionedActionHistory != null);

            // ToList snapshots the sequence, so later changes to the caller's collection do not
            // reach this component.
            this.deviceParameters = deviceParameters.ToList();

            PriroraAssert.Assert(PriroraAssert.ForAll(deviceParameters, p => p != null));

            // Runs before the subscription below, so any IsReadOnlyChanged raised by this first
            // update does not reach ClearRequestedState.
            UpdateReadOnlyAndEnabled();

            foreach (var parameter in this.deviceParameters)
            {
                parameter.IsReadOnlyChanged += ClearRequestedState;
            }

            foreach (var supportsConMonValueManager in this.deviceParameters.OfType<ISupportsConMonValueManager>())
            {
                // Lets these parameters read the last received state and request new states
                // through this component.
                supportsConMonValueManager.ConMonValueManager = this;
            }
        }

        #endregion Constructors


        #region Protected Properties

        protected override Owner LocalHostAsOwner
        {
            get { return LocalHostOwnership.Instance.BuildOwner(); }
        }

        #endregion Protected Properties


        #region Protected Methods

        protected override void HandleIntegrated()
        {
            base.HandleIntegrated();

            // Recomputed here unconditionally, unlike the change handlers, which recompute only
            // when the read-only decision flips.
            UpdateReadOnlyAndEnabled();
        }

        private void UpdateReadOnlyAndEnabled()
        {
            // Example: offline with AllowsOfflineChanges true is enabled even when not
            // contractually valid, while online and not contractually valid is read-only.
            var isEnabled = IsContractuallyValid || (!IsOnline && AllowsOfflineChanges);

            var isReadOnly = !isEnabled;

            m_hostStateImposesReadOnly = isReadOnly;

            foreach (var parameter in deviceParameters)
            {
                parameter.IsEnabled = isEnabled;

                parameter.UpdateReadOnly(this, isReadOnly, true);
            }
        }

        protected override bool HandleLastReceivedStateChanged(
            object lastReceivedState,
            bool isStateFromBulkStatus)
        {
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0}: {1} (Value = {2}).",
                nameof(HandleLastReceivedStateChanged), this, lastReceivedState);

            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0}: Checking against {1} DeviceParameter(s).",
                nameof(HandleLastReceivedStateChanged), deviceParameters.Count);

            foreach(var deviceParameter in deviceParameters)
            {
                // Parameters are tried in list order. Earlier ones keep a value they have already
                // processed even if a later one rejects it.
                var success = deviceParameter.ProcessNativeValue(lastReceivedState, isStateFromBulkStatus);

                if (!success)
                {
                    var resyncAttempted = SynchroniseState();

                    s_traceSource.TraceEvent(TraceEventType.Information, 0, "Received state of {0} for {1} has been rejected by {2}; sync {3} been attempted.",
                        lastReceivedState, this, deviceParameter, resyncAttempted ? "has" : "has not");

                    // False marks the state as not accepted, and the remaining parameters never
                    // see it.
                    return false;
                }
            }

            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0}: New value accepted by DeviceParameter(s).",
                nameof(HandleLastReceivedStateChanged));

            // While a request is outstanding, the requested state is brought into line with what
            // the device now reports.
            if (LastRequestedState != null)
            {
                SynchroniseRequestedStateToReceivedState();
            }

            return true;
        }

        protected override void HandleReceivedResultCode(ResultCode resultCode, object receivedState)
        {
            var message = string.Format("{0} received {1} with \"{2}\"", this, resultCode, receivedState ?? "null");

            var lastRequestedState = LastRequestedState;

            // Value comparison, so an equal value held in a different boxed object logs at Warning.
            if (lastRequestedState != null && !Equals(lastRequestedState, receivedState))
            {
                // Logged as Error only when a request was pending and the device answered with a
                // different state.
                s_traceSource.TraceEvent(TraceEventType.Error, 0,
                    "{0} ({1}).", message, "last requested state " + lastRequestedState);
            }
            else
            {
                s_traceSource.TraceEvent(TraceEventType.Warning, 0, message);
            }
        }

        private void Dispose()
        {
            lock (deviceParameters)
            {
                foreach (var parameter in deviceParameters)
                {
                    parameter.IsReadOnlyChanged -= ClearRequestedState;
                }

                // With the list empty, later received states pass the loop above unchecked and are
                // reported as accepted.
                deviceParameters.Clear();
            }
        }

        private void ClearRequestedState(object sender, EventArgs e)
        {
            var parameter = (DeviceParameter)sender;

            // Only a change to read-only drops a pending request; a parameter becoming writable
            // keeps it.
            if (parameter.IsReadOnly)
            {
                DropRequestedState();
            }
        }

        private void SynchroniseIsContractuallyValidChange()
        {
            // The field is true when the host state makes the controls read-only. Enablement is
            // recomputed only when that flips.
            var wasCompatible = m_hostStateImposesReadOnly;

            m_hostStateImposesReadOnly =
                !(IsContractuallyValid || (!IsOnline && AllowsOfflineChanges));

            if (wasCompatible != m_hostStateImposesReadOnly)
            {
                UpdateReadOnlyAndEnabled();
            }
        }

        protected override void HandleIsContractuallyValidChanged()
        {
            base.HandleIsContractuallyValidChanged();

            SynchroniseIsContractuallyValidChange();
        }

        protected override void HandleIsOnlineChanged()
        {
            base.HandleIsOnlineChanged();

            SynchroniseIsContractuallyValidChange();
        }

        public override string ToString()
        {
            return string.Format("PRIRORA ConMon I/O device component [{0}] @ {1}", Id, CompositionContext);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Calls the private parameterless Dispose, which unsubscribes from every
                    // parameter and empties the list.
                    Dispose();
                }
            }
            finally
            {
                // In finally so that base disposal runs even if unsubscribing throws.
                base.Dispose(disposing);
            }
        }

        #region IConMonValueManager

        bool IConMonValueManager.ShouldApplyReceivedState(object value)
        {
            // Every received state is applied, with no filtering at this level.
            return true;
        }

        int? IConMonValueManager.LastRequestThreadId
        {
            get { return LastRequestThreadId; }
        }

        int? IConMonValueManager.ReceivedStateDependencyThreadId
        {
            get { return ReceivedStateDependencyThreadId; }
        }

        bool IConMonValueManager.GetLastReceivedState<T>(out T nativeValue)
        {
            return GetLastReceivedState(out nativeValue);
        }

        bool IConMonValueManager.RequestSetState(object requestedState, bool scheduleQuery, bool isStateRequestedByUser)
        {
            return RequestSetState(requestedState, scheduleQuery, isStateRequestedByUser);
        }

        #endregion IConMonValueManager

        #endregion Protected Methods
    }


    /// <summary>
    /// Factory methods for building RenraTroDeviceParameters which capture common boilerplate construction code.
    /// </summary>
    public static class RenraTroDeviceParameterHostExtensions
    {
        /// <summary>
        /// Wraps the single parameter in an array and defers to the list overload, so both build
        /// the same ComponentId.
        /// </summary>
        public static RenraTroDeviceParameter BuildRenraTroParameter(this IHostsDeviceParameters host, ParameterId parameterId, DeviceParameter parameter, VersionedActionHistory versionHistory, uint numberOffset = (uint)0)
        {
            return BuildRenraTroParameter(host, parameterId, new[] { parameter }, versionHistory, numberOffset);
        }

        public static RenraTroDeviceParameter BuildRenraTroParameter(this IHostsDeviceParameters host, ParameterId parameterId, IEnumerable<DeviceParameter> parameters, VersionedActionHistory versionHistory, uint numberOffset = (uint)0)
        {
            // A driver host uses domain 0, an I/O host uses its OwnershipDomainId, and any other
            // host gets null.
            var ownershipDomainId = host is DanteDeviceDriver ? (DomainId?) 0 : (host as DanteDeviceIO)?.OwnershipDomainId;

            // Example: an I/O with Number 3 and numberOffset 2 gives component number 5, while a
            // driver gives just the offset.
            var number = (uint) (host is DanteDeviceIO ? ((DanteDeviceIO) host).Number : 0) + numberOffset;

            return new RenraTroDeviceParameter(ComponentId.Build(parameterId, number, ownershipDomainId), parameters, versionHistory);
        }
    }

}
