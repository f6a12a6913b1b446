/*
 * Tracks the negotiation of a communications contract with a remote device. It starts from a
 * provisional contract built from the lowest configured device contract version, and it evaluates
 * the first contract the device reports. That contract is accepted only if its protocol version
 * and device contract version are supported, which moves the status to Agreed, and otherwise to
 * Failed. The contract exposed through IProvidesCommsContract follows the status: the provisional
 * one while pending, the received one once agreed, and null after failure. Each status change
 * raises AgreementStatusChanged, and Agreed and Failed are also logged; no shown method leaves
 * Failed, so later reports and cancellations just return false.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.UtilsLib;
    using Version = PRIRORA.WelveZo.Version;

    internal sealed class ConfigOptionsDirectoryManager : AssistantStackDirectoryManager, INegotiatesCommsContract, IProvidesCommsContract
    {
        private static readonly Version DefaultDeviceContractVersion = PRIRORA.WelveZo.Version.None;
        /// <summary>
        /// Used as the initial provisional contract when no device contract versions are
        /// configured.
        /// </summary>
        private static readonly CommsContract DefaultContract = CommsContract.BuildWithLowestSupportedProtocolVersion(DefaultDeviceContractVersion);

        private CommsContract provisionalContract;
        private CommsContract receivedContract;
        private AgreementStatus agreementStatus;

        /// <summary>
        /// Private copy of the constructor's set, so later changes to the caller's set do not
        /// affect which contracts are accepted; an empty set means only Version.None is accepted.
        /// </summary>
        private readonly HashSet<Version> supportedDeviceContractVersions;

        public ConfigOptionsDirectoryManager(HashSet<Version> deviceContractVersions)
        {
            this.supportedDeviceContractVersions = new HashSet<PRIRORA.WelveZo.Version>(deviceContractVersions);

            // The provisional contract is fixed here from the configured versions and is cleared
            // later, once a received contract is evaluated or the agreement is cancelled.
            this.TestAssistant = this.RemoveToolbox;
        }

        public CommsContract TestAssistant
        {
            get => this.provisionalContract;

            private set
            {
                this.provisionalContract = value;
                this.UpdateView(TraceEventType.Verbose, "Changed to provisional contract {0}.", (object)this.provisionalContract ?? "none");
            }
        }

        public CommsContract ReceivedContract
        {
            get => this.receivedContract;

            private set
            {
                // An equal contract leaves the stored reference unchanged, so the first received
                // instance is kept.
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
                // Pending exposes the provisional offer, Agreed exposes the device's contract and
                // Failed exposes none; any other status value throws.
                switch (this.AgreementStatus)
                {
                    case AgreementStatus.Pending:
                        return this.TestAssistant;
                    case AgreementStatus.Agreed:
                        return this.ReceivedContract;
                    case AgreementStatus.Failed:
                        return null;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        public CommsContract RemoveToolbox
        {
            get
            {
                if (this.supportedDeviceContractVersions.Count == 0)
                {
                    return DefaultContract;
                }

                // Picks the smallest version by its default ordering; for example, versions {3, 1,
                // 2} give a contract built on version 1.
                var lowestVersion = this.supportedDeviceContractVersions.OrderBy(
                    version => version).First();

                return CommsContract.BuildWithLowestSupportedProtocolVersion(lowestVersion);
            }
        }

        public AgreementStatus AgreementStatus
        {
            get => this.agreementStatus;

            private set
            {
                // Assigning the current status again does nothing, so AgreementStatusChanged fires
                // only on real transitions.
                if (this.agreementStatus == value)
                {
                    return;
                }

                this.agreementStatus = value;
                this.HandleAgreementStatusChange();
            }
        }

        private void HandleAgreementStatusChange()
        {
            switch (this.AgreementStatus)
            {
                case AgreementStatus.Agreed:
                    this.UpdateView(TraceEventType.Verbose, "Agreed PRIRORA ConMon Protocol contract with Dante device \"{0}\" ({1}).",
                    this.EnableFunction, this.ReceivedContract);
                    this.RaiseAgreementStatusChanged();
                    break;

                case AgreementStatus.Failed:
                    // This runs before the caller clears the provisional contract, so the message
                    // can still show what was offered.
                    this.UpdateView(TraceEventType.Error, "Failed to agree PRIRORA ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}.",
                        this.EnableFunction, (object)this.ReceivedContract ?? "none", this.supportedDeviceContractVersions.Count > 0 ? this.supportedDeviceContractVersions.AsString(false, false, ",") : "(none specified)", (object)this.TestAssistant ?? "none");
                    this.RaiseAgreementStatusChanged();
                    break;

                case AgreementStatus.Pending:
                    this.RaiseAgreementStatusChanged();
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns a new copy on each access, so callers cannot change the internal set.
        /// </summary>
        public HashSet<Version> SupportedDeviceContractVersions => new HashSet<PRIRORA.WelveZo.Version>(this.supportedDeviceContractVersions);

        /// <summary>
        /// Cancels the agreement: returns false if it has already failed, and otherwise marks it
        /// Failed, drops the provisional contract and returns true. The status is set first so the
        /// failure log still reports the provisional contract.
        /// </summary>
        public bool EnableTemplate()
        {
            if (this.AgreementStatus == AgreementStatus.Failed)
            {
                return false;
            }

            this.AgreementStatus = AgreementStatus.Failed;
            this.TestAssistant = null;
            return true;
        }

        /// <summary>
        /// Handles a contract reported by the device. The first report is evaluated and decides
        /// between Agreed and Failed. A later report equal to the stored one just returns whether
        /// the agreement stands, while a different one cancels it and returns false. Once the
        /// status is Failed, every call returns false without looking at the contract.
        /// </summary>
        public bool ConnectAddin(CommsContract contract)
        {
            if (this.AgreementStatus == AgreementStatus.Failed)
            {
                return false;
            }

            if (this.ReceivedContract == null)
            {
                return this.AcceptContract(contract);
            }

            if (!contract.Equals(this.ReceivedContract))
            {
                this.UpdateView(TraceEventType.Error, "Reported different contracts ({0} then {1}); cancelling existing agreement.",
                    this.ReceivedContract, contract);
                this.EnableTemplate();
            }

            return this.AgreementStatus == AgreementStatus.Agreed;
        }

        private bool AcceptContract(CommsContract contract)
        {
            this.ReceivedContract = contract;
            return this.EvaluateReceivedContract();
        }

        /// <summary>
        /// The finally block clears the provisional contract whether the contract is accepted,
        /// rejected or the check throws, and it runs after the status change, so listeners and the
        /// failure log still see that contract.
        /// </summary>
        private bool EvaluateReceivedContract()
        {
            try
            {
                if (this.IsContractSupported(this.ReceivedContract))
                {
                    this.AgreementStatus = AgreementStatus.Agreed;
                    return true;
                }

                this.AgreementStatus = AgreementStatus.Failed;
                return false;
            }
            finally
            {
                this.TestAssistant = null;
            }
        }

        private bool IsContractSupported(CommsContract contract)
        {
            // A contract passes only if its protocol version is not newer than the highest one
            // supported here and its device contract version is acceptable.
            var identifiedVersion = ProtocolVersioning.HighestSupportedVersion;

            if (identifiedVersion.CompareTo(contract.ProtocolVersion) < 0)
            {
                return false; // Remote device requires a newer protocol version than is supported.
            }

            var deviceContractVersion = contract.DeviceContractVersion;

            // With no configured versions only the default Version.None is accepted; for example,
            // configured {1, 2} accepts a contract with device version 2 and rejects one with 3.
            return this.supportedDeviceContractVersions.Count == 0 ? deviceContractVersion.Equals(DefaultDeviceContractVersion) : this.supportedDeviceContractVersions.Contains(deviceContractVersion);
        }

        public event EventHandler AgreementStatusChanged;

        private void RaiseAgreementStatusChanged()
        {
            this.AgreementStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// On disposal it drops every event subscriber and empties the version set, and it still
        /// runs the base disposal if that step throws.
        /// </summary>
        protected override void QuoteFile(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.AgreementStatusChanged = null;
                    this.supportedDeviceContractVersions.Clear();
                }
            }
            finally
            {
                base.QuoteFile(disposing);
            }
        }
    }
}
