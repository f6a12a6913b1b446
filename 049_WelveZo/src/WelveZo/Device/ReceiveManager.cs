/*
 * Negotiates the communications contract with one device and exposes the contract to use at each
 * stage. It starts with a provisional contract built from the lowest supported device contract
 * version. The first contract reported by the device is checked against the protocol limit and the
 * supported versions, moving the status to Agreed or Failed. A later report that differs from the
 * first cancels the agreement, and no path leads out of Failed. Every status change raises
 * AgreementStatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Device
{
    internal sealed class ReceiveManager : TraceableComponent, INegotiatesCommsContract, IProvidesCommsContract
    {
        private static readonly Version noVersion = Version.None;

        /// <summary>
        /// Fallback for a device with no declared contract versions: the lowest protocol version
        /// paired with Version.None, the only device version IsContractSupported accepts when the
        /// set is empty.
        /// </summary>
        private static readonly CommsContract defaultContract = CommsContract.BuildWithLowestSupportedProtocolVersion(noVersion);

        private CommsContract provisionalContract;

        private CommsContract receivedContract;

        private AgreementStatus agreementStatus;

        private readonly HashSet<Version> supportedVersions;

        public ReceiveManager(HashSet<Version> supportedDeviceContractVersions)
        {
            // Copied, so later changes to the caller's set do not alter what this instance
            // accepts.
            supportedVersions = new HashSet<Version>(supportedDeviceContractVersions);
            // Contract hands this out while the status is Pending.
            CloneStub = ReplaceVector;
        }

        public CommsContract CloneStub
        {
            get
            {
                return provisionalContract;
            }
            private set
            {
                provisionalContract = value;
                TraceEvent(TraceEventType.Verbose, "Changed to provisional contract {0}.", new object[] { provisionalContract ?? (object) "none" });
            }
        }

        public CommsContract ReceivedContract
        {
            get
            {
                return receivedContract;
            }
            private set
            {
                // Setting an equal contract keeps the existing instance.
                if (value.Equals(receivedContract))
                    return;
                receivedContract = value;
            }
        }

        CommsContract IProvidesCommsContract.Contract
        {
            get
            {
                // Pending yields the provisional contract, Agreed the device's reported contract
                // and Failed null, so callers must handle null after a failed negotiation.
                switch (AgreementStatus)
                {
                    case AgreementStatus.Pending:
                        return CloneStub;
                    case AgreementStatus.Agreed:
                        return ReceivedContract;
                    case AgreementStatus.Failed:
                        return null;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        public CommsContract ReplaceVector
        {
            get
            {
                if (supportedVersions.Count == 0)
                    return defaultContract;
                // Orders the supported versions ascending and takes the first, so for versions 3,
                // 1 and 2 the provisional contract carries version 1.
                return CommsContract.BuildWithLowestSupportedProtocolVersion(
                    supportedVersions.OrderBy(x => x).First());
            }

        }

        public AgreementStatus AgreementStatus
        {
            get
            {
                return agreementStatus;
            }
            private set
            {
                // Only a real change is reported, so setting the same status twice neither traces
                // nor raises the event again.
                if (agreementStatus == value)
                    return;
                agreementStatus = value;
                ReportAgreementStatus();
            }
        }

        private void ReportAgreementStatus()
        {
            // All three statuses raise AgreementStatusChanged. Agreed and Failed also trace, and
            // the Failed trace lists the received contract, the supported versions and the
            // provisional contract.
            switch (AgreementStatus)
            {
                case AgreementStatus.Pending:
                    RaiseAgreementStatusChanged();
                    break;
                case AgreementStatus.Agreed:
                    TraceEvent(TraceEventType.Verbose, "Agreed PRIRORA ConMon Protocol contract with Dante device \"{0}\" ({1}).", new object[]
                                                                                                                               {
                                                                                                                                   TracePrefix,
                                                                                                                                   ReceivedContract
                                                                                                                               });
                    RaiseAgreementStatusChanged();
                    break;
                case AgreementStatus.Failed:
                    TraceEvent(TraceEventType.Information, "Failed to agree PRIRORA ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}.",
                                                             new object[]
                                                             {
                                                                 TracePrefix,
                                                                 ReceivedContract ?? (object)"none",
                                                                 supportedVersions.Count > 0 ? supportedVersions.AsString() : "(none specified)",
                                                                 CloneStub ?? (object)"none"
                                                             });
                    RaiseAgreementStatusChanged();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        public HashSet<Version> SupportedDeviceContractVersions
        {
            get
            {
                return new HashSet<Version>(supportedVersions);
            }
        }

        /// <summary>
        /// Moves to Failed and drops the provisional contract. It returns false when already
        /// failed, so the event and trace happen only on the first failure. The status is set
        /// before the provisional contract is cleared, so the failure trace still shows it.
        /// </summary>
        public bool HandleSupportedDeviceContractVersionsReceived()
        {
            if (AgreementStatus == AgreementStatus.Failed)
                return false;
            AgreementStatus = AgreementStatus.Failed;
            CloneStub = null;
            return true;
        }

        public bool DoProtocolNegotiation(CommsContract contract)
        {
            if (AgreementStatus == AgreementStatus.Failed)
                return false;
            // The first reported contract decides the outcome through validation.
            if (ReceivedContract == null)
            {
                return ReceiveContract(contract);
            }
            // A matching repeat report keeps the current status. A different one forces Failed,
            // after which this method and all later calls return false.
            if (!contract.Equals(ReceivedContract))
            {
                TraceEvent(TraceEventType.Error, "Reported different contracts ({0} then {1}); cancelling existing agreement.", new object[]
                                                                                                                                 {
                                                                                                                                     ReceivedContract,
                                                                                                                                     contract
                                                                                                                                 });
                HandleSupportedDeviceContractVersionsReceived();
            }
            return AgreementStatus == AgreementStatus.Agreed;
        }

        private bool ReceiveContract(CommsContract contract)
        {
            ReceivedContract = contract;
            return ValidateReceivedContract();
        }

        private bool ValidateReceivedContract()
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
                // Runs whether validation succeeds or throws, so the provisional contract is gone
                // once a contract has been received. It is cleared after the status change so that
                // a failure trace still reports it.
                CloneStub = null;
            }
        }

        private bool IsContractSupported(CommsContract contract)
        {
            // Rejects a contract whose protocol version is above the highest this side supports;
            // an equal or lower version passes.
            var highestSupportedVersion = ProtocolVersioning.HighestSupportedVersion;
            if (highestSupportedVersion.CompareTo(contract.ProtocolVersion) < 0)
                return false;
            var deviceContractVersion = contract.DeviceContractVersion;
            // With no declared versions only Version.None is accepted; otherwise the device
            // version must be in the set. For example, with versions 1 and 2, a contract at 2 is
            // supported and one at 3 is not.
            if (supportedVersions.Count == 0)
                return deviceContractVersion.Equals(noVersion);
            return supportedVersions.Contains(deviceContractVersion);
        }

        public event EventHandler AgreementStatusChanged;

        private void RaiseAgreementStatusChanged()
        {
            // Copies the delegate first, so an unsubscribe between the null check and the call
            // cannot leave it null.
            EventHandler handler = AgreementStatusChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Dropping all handlers stops subscribers from being called after disposal and
                    // releases the references to them.
                    AgreementStatusChanged = null;
                    supportedVersions.Clear();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
