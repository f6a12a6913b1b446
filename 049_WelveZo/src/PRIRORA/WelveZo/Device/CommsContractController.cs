/*
 * Tracks the negotiation of a vendor comms contract with one device through the AgreementStatus
 * values Pending, Agreed and Failed. A provisional contract is built from the lowest supported
 * version, or from NoVersion when the set is empty. IProvidesCommsContract.Contract exposes it
 * while Pending. The first contract passed to EditBuilder becomes ReceivedContract and is checked
 * against the serializer's highest protocol version and the supported versions, which moves the
 * status to Agreed or Failed and clears the provisional contract. A later, different contract or a
 * call to NavigateConnection moves the status to Failed, and no path leads out of Failed. Each
 * status change is logged and raises AgreementStatusChanged.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.UtilsLib;
    using Version = PRIRORA.WelveZo.Version;

    /// <summary>
    /// Controls decisions over the choice of vendor communications contract used by a device.
    /// </summary>
    internal sealed class CommsContractController : SolteRenDevice, INegotiatesCommsContract, IProvidesCommsContract
    {
        /// <summary>
        /// Sending contract used before agreement; nulled once an outcome is reached.
        /// </summary>
        private CommsContract provisionalContract;
        /// <summary>
        /// First contract reported by the device; kept after a contradiction so the failure log can
        /// show it.
        /// </summary>
        private CommsContract receivedContract;
        private AgreementStatus agreementStatus;
        /// <summary>
        /// Private copy of the versions this device accepts; an empty set means only NoVersion is
        /// acceptable.
        /// </summary>
        private readonly HashSet<Version> supportedVersions;
        private EventHandler agreementStatusChanged;

        /// <summary>
        /// Constructs a new instance of the <see cref="CommsContractController"/> class.
        /// </summary>
        /// <param name="supportedVersions">
        /// The supported versions to assign to this device.
        /// </param>
        public CommsContractController(HashSet<Version> supportedVersions)
        {
            // Copying means later changes to the caller's set, or the Clear in CleanOutline, don't
            // affect each other.
            this.supportedVersions = new HashSet<Version>(supportedVersions);
            // The provisional contract is computed once here; BuildRegistry is not consulted again
            // afterwards.
            this.SearchSelection = this.BuildRegistry;
        }

        private static readonly Version NoVersion = Version.None;

        /// <summary>
        /// Static initializers run in textual order, so NoVersion is already assigned here; moving
        /// this above it would pass an uninitialised value.
        /// </summary>
        private static readonly CommsContract DefaultContract = CommsContract.BuildWithLowestSupportedProtocolVersion(NoVersion);

        /// <summary>
        /// Gets the provisional comms contract established for the device.
        /// Only valid while AgreementStatus is Pending, and only valid for the purposes of sending.
        /// </summary>
        public CommsContract SearchSelection
        {
            get => this.provisionalContract;
            private set
            {
                this.provisionalContract = value;
                // The object cast lets ?? mix the contract with the "none" string when the value
                // is null.
                this.PrintLine(
                    TraceEventType.Verbose,
                    "Changed to provisional contract {0}.",
                    this.provisionalContract ?? (object)"none");
            }
        }

        /// <summary>
        /// Gets the vendor communications contract agreed with the device.
        /// Can only be valid if AgreementStatus is Agreed.
        /// </summary>
        public CommsContract ReceivedContract
        {
            get => this.receivedContract;
            private set
            {
                // An equal contract keeps the existing instance rather than replacing it.
                if (value.Equals(this.receivedContract))
                {
                    return;
                }

                this.receivedContract = value;
            }
        }

        CommsContract IProvidesCommsContract.Contract
        {
            get
            {
                // Chooses the contract to send by status; Failed yields null, which DeviceState
                // treats as having no contract and stops requesting.
                switch (this.AgreementStatus)
                {
                    case AgreementStatus.Pending:
                        return this.SearchSelection;
                    case AgreementStatus.Agreed:
                        return this.ReceivedContract;
                    case AgreementStatus.Failed:
                        return null;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Gets the initial provisional contract, based on the lowest supported device contract version.
        /// </summary>
        public CommsContract BuildRegistry
        {
            get
            {
                // With no supported versions the static default built from NoVersion is used,
                // matching the NoVersion-only rule in IsSendContractAcceptable.
                if (this.supportedVersions.Count == 0)
                {
                    return DefaultContract;
                }

                // Orders by Version's default comparison, so for versions 2 and 5 the contract is
                // built on 2.
                return CommsContract.BuildWithLowestSupportedProtocolVersion(
                    this.supportedVersions.OrderBy(d => d).First());
            }
        }

        /// <summary>
        /// The status of the agreement (provisional or established) between us and the device
        /// of the active vendor comms contract to use.
        /// </summary>
        public AgreementStatus AgreementStatus
        {
            get => this.agreementStatus;
            private set
            {
                // A repeated status causes no log entry or event.
                if (this.agreementStatus == value)
                {
                    return;
                }

                this.agreementStatus = value;
                // The field is written first so logging and event handlers read the new status.
                this.ReportAgreementStatus();
            }
        }

        /// <summary>
        /// Fires event to notify changes.
        /// </summary>
        private void ReportAgreementStatus()
        {
            // Pending logs nothing but still raises the event below; an unknown value throws
            // before any event is raised.
            switch (this.AgreementStatus)
            {
                case AgreementStatus.Pending:
                    break;
                case AgreementStatus.Agreed:
                    {
                        this.PrintLine(
                            TraceEventType.Verbose,
                            "Agreed PRIRORA ConMon Protocol contract with Dante device \"{0}\" ({1}).",
                            this.DeviceName,
                            this.ReceivedContract);
                    }

                    break;
                case AgreementStatus.Failed:
                    {
                        this.PrintLine(
                            TraceEventType.Warning,
                            "Failed to agree PRIRORA ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}.",
                            this.DeviceName,
                            this.ReceivedContract ?? (object)"none",
                            this.supportedVersions.Count > 0
                                ? this.supportedVersions.AsString(false, false, ",")
                                : "(none specified)",
                            this.SearchSelection ?? (object)"none");
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            this.OnAgreementStatusChanged();
        }

        /// <summary>
        /// Returns a fresh copy on each call, so callers can't alter the internal set.
        /// </summary>
        public HashSet<Version> SupportedDeviceContractVersions => new HashSet<Version>(this.supportedVersions);

        /// <summary>
        /// Returns true only on the transition into Failed. The status is set before the
        /// provisional contract is cleared, so the failure log still shows that contract.
        /// </summary>
        public bool NavigateConnection()
        {
            if (this.AgreementStatus == AgreementStatus.Failed)
            {
                // We've already failed.
                return false;
            }

            this.AgreementStatus = AgreementStatus.Failed;
            this.SearchSelection = null;
            return true;
        }

        /// <summary>
        /// Returns true only while agreed. The first report is evaluated, a repeat of the same
        /// contract returns the current status, and a different one ends the agreement.
        /// </summary>
        public bool EditBuilder(CommsContract selectedContract)
        {
            if (this.AgreementStatus == AgreementStatus.Failed)
            {
                return false;
            }

            if (this.ReceivedContract == null)
            {
                return this.AcceptFirstContract(selectedContract);
            }

            // Reaching here means a contract was already evaluated, so the status is Agreed and a
            // matching repeat returns true.
            if (!selectedContract.Equals(this.ReceivedContract))
            {
                // The device contradicted us!
                this.PrintLine(
                    TraceEventType.Error,
                    "Reported different contracts ({0} then {1}); cancelling existing agreement.",
                    this.ReceivedContract,
                    selectedContract);

                // Moves to Failed, so the check below returns false.
                this.NavigateConnection();
            }

            return this.AgreementStatus == AgreementStatus.Agreed;
        }

        private bool AcceptFirstContract(CommsContract selectedContract)
        {
            this.ReceivedContract = selectedContract;
            return this.AcceptMatchingContract();
        }

        private bool AcceptMatchingContract()
        {
            try
            {
                // The status is set inside the try, so the Failed log runs while SearchSelection
                // still holds the provisional contract; the finally clears it whatever the
                // outcome.
                if (this.IsSendContractAcceptable(this.ReceivedContract))
                {
                    this.AgreementStatus = AgreementStatus.Agreed;
                    return true;
                }

                this.AgreementStatus = AgreementStatus.Failed;
                return false;
            }
            finally
            {
                this.SearchSelection = null;
            }
        }

        private bool IsSendContractAcceptable(CommsContract selectedContract)
        {
            // Reject the comms contract if our implementation does not support the version it is based on;
            // this might happen if an older module is running with a newer version app.
            var serializerProtocolVersion = ProtocolVersioning.HighestSupportedVersion;
            // Rejects contracts on a newer protocol than this serializer handles: with a highest
            // version of 2, a contract on 3 fails, while 2 or lower passes.
            if (serializerProtocolVersion.CompareTo(selectedContract.ProtocolVersion) < 0)
            {
                return false;
            }

            var contractVersion = selectedContract.DeviceContractVersion;

            if (this.supportedVersions.Count == 0)
            {
                // With no configured versions only a contract on NoVersion is accepted.
                return contractVersion.Equals(NoVersion);
            }

            return this.supportedVersions.Contains(contractVersion);
        }

        public event EventHandler AgreementStatusChanged
        {
            add
            {
                // Lock-free add: combines with a snapshot and publishes only if the field still
                // holds that snapshot, otherwise retries with the value CompareExchange returned.
                EventHandler handler = this.agreementStatusChanged;
                EventHandler useHandler;

                do
                {
                    useHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(useHandler, value);
                    handler = Interlocked.CompareExchange(ref this.agreementStatusChanged, newHandler, useHandler);
                }
                while (!ReferenceEquals(handler, useHandler));
            }
            remove
            {
                // Same compare-and-swap loop as add, so concurrent removals and additions aren't
                // lost.
                EventHandler handler = this.agreementStatusChanged;
                EventHandler useHandler;

                do
                {
                    useHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(useHandler, value);
                    handler = Interlocked.CompareExchange(ref this.agreementStatusChanged, newHandler, useHandler);
                }
                while (!ReferenceEquals(handler, useHandler));
            }
        }

        private void OnAgreementStatusChanged()
        {
            // A local snapshot keeps a concurrent removal from nulling the delegate between the
            // null check and the invoke.
            EventHandler agreementStatusChangedEvent = this.agreementStatusChanged;
            agreementStatusChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        protected override void CleanOutline(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Drops all subscribers and supported versions on disposal; the finally runs
                    // base cleanup even if this throws.
                    this.agreementStatusChanged = null;
                    this.supportedVersions.Clear();
                }
            }
            finally
            {
                base.CleanOutline(disposing);
            }
        }
    }
}
