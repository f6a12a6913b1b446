/*
 * Negotiates the ConMon contract with a device, starting from a provisional contract built from
 * the lowest supported device contract version. It accepts the first contract the device reports
 * if that contract's protocol version is not above the highest one supported here and its device
 * contract version is allowed. A later report that differs fails the agreement. Agreed and Failed
 * are reported through AttachDisk, and every status change raises AgreementStatusChanged, which
 * NodeSite uses to abort validation. Once Failed, JoinAddin and InsertQueue refuse further
 * changes, and IProvidesCommsContract.Contract picks the provisional contract, the received one or
 * null according to the status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Device
{
    internal sealed class IconTree : AddinResolver, INegotiatesCommsContract, IProvidesCommsContract
    {
        public IconTree([NotNull] HashSet<Version> supportedDeviceContractVersions)
        {
            // Copied so that later changes to the caller's set do not alter what this negotiator
            // supports.
            this.supportedDeviceContractVersions = new HashSet<Version>(supportedDeviceContractVersions);
            // Until the device replies, the contract offered is the one BuildAction derives from
            // the lowest supported version.
            UnregisterSelection = BuildAction;
        }

        private static readonly Version UnknownContractVersion = Version.None;

        /// <summary>
        /// Used as the provisional contract when no device contract versions are supported; its
        /// device contract version is Version.None, the only one IsContractSupported then accepts.
        /// </summary>
        private static readonly CommsContract DefaultContract = CommsContract.BuildWithLowestSupportedProtocolVersion(UnknownContractVersion);

        private CommsContract provisionalContract;

        private CommsContract receivedContract;

        [NotNull]
        public CommsContract UnregisterSelection
        {
            get { return provisionalContract; }
            private set
            {
                provisionalContract = value;

                // Null is passed as the text "none" so the trace still has an argument when the
                // provisional contract is cleared.
                AttachDisk(TraceEventType.Verbose, "Changed to provisional contract {0}.", provisionalContract ?? (object)"none");
            }
        }

        /// <summary>The contract received from the Dante device, if any.</summary>
        [CanBeNull]
        public CommsContract ReceivedContract
        {
            get { return receivedContract; }
            private set
            {
                // Assigning an equal contract does nothing, so the stored instance stays the first
                // one received.
                if (value.Equals(receivedContract))
                {
                    return;
                }

                receivedContract = value;
            }
        }

        CommsContract IProvidesCommsContract.Contract
        {
            get
            {
                // Pending returns the provisional contract still being offered and Agreed returns
                // the device's reported one. Failed yields null, which stops NodeSite from sending
                // bulk status requests.
                switch (AgreementStatus)
                {
                    case AgreementStatus.Pending:
                        return UnregisterSelection;
                    case AgreementStatus.Agreed:
                        return ReceivedContract;
                    case AgreementStatus.Failed:
                        return null;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>The ideal contract to request from the device if we haven't received any contract from it yet.</summary>
        [NotNull]
        public CommsContract BuildAction
        {
            get
            {
                if (supportedDeviceContractVersions.Count == 0)
                {
                    return DefaultContract;
                }

                // Picks the smallest supported version; for example {3, 2} gives a contract built
                // from 2 with the lowest protocol version.
                return CommsContract.BuildWithLowestSupportedProtocolVersion(supportedDeviceContractVersions.OrderBy(k => k).First());
            }
        }

        private readonly HashSet<Version> supportedDeviceContractVersions;

        private AgreementStatus agreementStatus;

        public AgreementStatus AgreementStatus
        {
            get { return agreementStatus; }
            private set
            {
                // Assigning the same status again neither traces nor raises
                // AgreementStatusChanged.
                if (agreementStatus == value)
                {
                    return;
                }

                agreementStatus = value;

                OnAgreementStatusChanged();
            }
        }

        private void OnAgreementStatusChanged()
        {
            switch (AgreementStatus)
            {
                case AgreementStatus.Agreed:
                    AttachDisk(
                        TraceEventType.Verbose,
                        "Agreed PRIRORA ConMon Protocol contract with Dante device \"{0}\" ({1}).",
                        ConnectPane,
                        ReceivedContract);
                    break;
                case AgreementStatus.Failed:
                    AttachDisk(
                        TraceEventType.Error,
                        "Failed to agree PRIRORA ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}.",
                        ConnectPane,
                        (object)ReceivedContract ?? "none",
                        supportedDeviceContractVersions.Count > 0 ? supportedDeviceContractVersions.AsString(false, false, ",") : "(none specified)",
                        (object)UnregisterSelection ?? "none");
                    break;
                case AgreementStatus.Pending:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            RaiseAgreementStatusChanged();
        }

        public HashSet<Version> SupportedDeviceContractVersions
        {
            // Returns a copy so callers cannot change the set that IsContractSupported checks
            // against.
            get { return new HashSet<Version>(supportedDeviceContractVersions); }
        }

        /// <summary>
        /// Forces the agreement into Failed and drops the provisional contract. It returns false
        /// only when the agreement had already failed, so the status event fires once.
        /// </summary>
        public bool JoinAddin()
        {
            if (AgreementStatus == AgreementStatus.Failed)
            {
                return false; // already failed
            }

            AgreementStatus = AgreementStatus.Failed;
            UnregisterSelection = null;

            return true;
        }

        /// <summary>
        /// Takes a contract reported by the device and returns whether the agreement now stands.
        /// The first report is evaluated, and a later equal report keeps the current status. A
        /// differing report fails the agreement; for example, reports of 3 then 2 turn Agreed into
        /// Failed and return false.
        /// </summary>
        public bool InsertQueue(CommsContract contract)
        {
            if (AgreementStatus == AgreementStatus.Failed)
            {
                return false; // already failed
            }

            if (ReceivedContract == null)
            {
                return AgreeContract(contract);
            }

            if (!contract.Equals(ReceivedContract))
            {
                AttachDisk(
                    TraceEventType.Error,
                    "Reported different contracts ({0} then {1}); cancelling existing agreement.",
                    ReceivedContract,
                    contract);
                JoinAddin();
            }

            // An equal report keeps the earlier agreement and returns true, while a mismatch has
            // just set Failed and returns false.
            return AgreementStatus == AgreementStatus.Agreed;
        }

        private bool AgreeContract(CommsContract contract)
        {
            // Stored before evaluation so the Agreed or Failed trace raised by the status change
            // can show the received contract.
            ReceivedContract = contract;
            return EvaluateReceivedContract();
        }

        private bool EvaluateReceivedContract()
        {
            try
            {
                if (IsContractSupported(ReceivedContract))
                {
                    AgreementStatus = AgreementStatus.Agreed;
                    return true;
                }

                AgreementStatus = AgreementStatus.Failed;
                return false;
            }
            finally
            {
                // Placed in finally so the provisional contract is cleared whether the contract is
                // accepted, rejected or evaluation throws. After a reply only the received
                // contract matters.
                UnregisterSelection = null;
            }
        }

        private bool IsContractSupported([NotNull] CommsContract contract)
        {
            // A protocol version above the highest one supported here is rejected outright, before
            // the device contract version is looked at.
            if (ProtocolVersioning.HighestSupportedVersion.CompareTo(contract.ProtocolVersion) < 0)
            {
                return false;
            }

            var deviceContractVersion = contract.DeviceContractVersion;
            var unknownContractVersion = UnknownContractVersion;

            // With no supported versions configured, only a device contract version equal to
            // Version.None passes.
            if (supportedDeviceContractVersions.Count == 0)
            {
                return deviceContractVersion.Equals(unknownContractVersion);
            }

            return supportedDeviceContractVersions.Contains(deviceContractVersion);
        }

        /// <summary>AgreementStatus changed.</summary>
        public event EventHandler AgreementStatusChanged
        {
            add
            {
                EventHandler handler = agreementStatusChanged;
                // Lock-free subscribe: combine with the handler last seen and publish only if the
                // field still holds it. If another thread changed the field meanwhile, retry with
                // the value CompareExchange returned.
                while (true)
                {
                    var assumedValue = handler;
                    var newValue = (EventHandler)Delegate.Combine(assumedValue, value);
                    handler = Interlocked.CompareExchange(ref agreementStatusChanged, newValue, assumedValue);
                    if (handler == assumedValue)
                    {
                        break;
                    }
                }
            }

            remove
            {
                EventHandler handler = agreementStatusChanged;
                while (true)
                {
                    var assumedValue = handler;
                    // Same compare-and-swap retry as add, removing the handler instead.
                    var newValue = (EventHandler)Delegate.Remove(assumedValue, value);
                    handler = Interlocked.CompareExchange(ref agreementStatusChanged, newValue, assumedValue);
                    if (handler == assumedValue)
                    {
                        break;
                    }
                }
            }
        }

        private EventHandler agreementStatusChanged;

        private void RaiseAgreementStatusChanged()
        {
            // Copied to a local so a concurrent unsubscribe between the null check and the call
            // cannot leave a null delegate to invoke.
            EventHandler handler = agreementStatusChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void UnregisterPane(bool disposing)
        {
            try
            {
                // Subscribers are dropped and the supported set emptied only on explicit disposal;
                // the base disposal runs in finally even if this throws.
                if (disposing)
                {
                    agreementStatusChanged = null;
                    supportedDeviceContractVersions.Clear();
                }
            }
            finally
            {
                base.UnregisterPane(disposing);
            }
        }
    }
}
