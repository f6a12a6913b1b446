using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Tracing;

using UtilsLib;


namespace PRIRORA.WelveZo.Device
{
    // Purpose is to handle state of PRIRORA protocol comms contract agreement with device.
    internal sealed class ClientLayout : CommandCollection, INegotiatesCommsContract, IProvidesCommsContract
    {
        private readonly HashSet<Version> supportedVersions;

        private CommsContract provisionalContract;

        private CommsContract receivedContract;

        private AgreementStatus agreementStatus;

        public ClientLayout(HashSet<Version> supportedDeviceContractVersions)
        {
            // Copied so later changes to the caller's set cannot alter which versions are
            // accepted.
            supportedVersions = new HashSet<Version>(supportedDeviceContractVersions);

            // Starts Pending (the enum default) with the lowest supported version as the
            // provisional offer.
            PrintDrive = CloseDrive;
        }

        private static readonly Version wildcardVersion    = Version.None;
        /// <summary>
        /// Used when no versions are configured; IsAcceptable then accepts only the wildcard device
        /// version.
        /// </summary>
        private static readonly CommsContract defaultContract = CommsContract.BuildWithLowestSupportedProtocolVersion(wildcardVersion);

        public CommsContract PrintDrive
        {
            get { return provisionalContract; }
            private set
            {
                provisionalContract = value;

                HideDisk(TraceEventType.Verbose, "Changed to provisional contract {0}.", (object)provisionalContract ?? "none");
            }
        }

        public CommsContract ReceivedContract
        {
            get { return receivedContract; }
            private set
            {
                // A null value throws here; only AcceptFirstContract sets this, with the contract
                // reported by the device.
                if (value.Equals(receivedContract)) return;
                receivedContract = value;
            }
        }

        CommsContract IProvidesCommsContract.Contract
        {
            get
            {
                // Failed yields null, which ActivityStream takes as no contract and stops
                // requesting.
                switch (AgreementStatus)
                {
                    case AgreementStatus.Pending:
                        return PrintDrive;
                    case AgreementStatus.Agreed:
                        return ReceivedContract;
                    case AgreementStatus.Failed:
                        return null;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        // Warning: the UI thread checks these properties, so care must be taken
        // to avoid race conditions, e.g. if an agreement is attempted, fails, and then
        // a new agreement is attempted before the property becomes observed by the UI.
        public CommsContract CloseDrive
        {
            get
            {
                // Chooses the smallest configured version, e.g. {3, 1, 2} gives a contract built
                // for 1.
                return supportedVersions.Count == 0
                           ? defaultContract
                           : CommsContract.BuildWithLowestSupportedProtocolVersion(
                               supportedVersions.OrderBy(version => version).First());
            }
        }

        public AgreementStatus AgreementStatus
        {
            get { return agreementStatus; }
            private set
            {
                // Listeners are raised only on a real change, so repeated Failed settings notify
                // once.
                if (agreementStatus == value) return;

                agreementStatus = value;

                OnAgreementStatusChanged();
            }
        }

        private void OnAgreementStatusChanged()
        {
            switch (AgreementStatus)
            {
                case AgreementStatus.Agreed:
                    HideDisk(TraceEventType.Information, "Agreed PRIRORA ConMon Protocol contract with Dante device \"{0}\" ({1}).", NavigateSymbol, ReceivedContract);
                    break;
                case AgreementStatus.Failed:
                    object received = (object)ReceivedContract ?? "none";
                    var supported = supportedVersions.Count > 0 ? supportedVersions.AsString() : "(none specified)";
                    object provisional = (object)PrintDrive ?? "none";

                    HideDisk(TraceEventType.Warning, "Failed to agree PRIRORA ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}.", NavigateSymbol, received, supported, provisional);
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
            // Returns a copy so callers cannot change the set used for acceptance.
            get { return new HashSet<Version>(supportedVersions); }
        }

        public bool ViewBuilder()
        {
            // Failed is final; once reached, no method in this class leaves it.
            if (AgreementStatus == AgreementStatus.Failed) return false;

            // Agreement cancelation only matters till the negotiation has started. Until a contract is established,
            // the JalveVik state in the device is inactive and at its defaults, so there's no explicit teardown
            // to be done. Once an agreement is established, we can't reverse it.

            AgreementStatus = AgreementStatus.Failed;

            // Don't forget to do this, otherwise State can return stale information.

            PrintDrive = null;

            return true;
        }

        // Called by received (and composed) CM_VENDOR_SET_RESULT controls messages.
        public bool EnableIcon(CommsContract contract)
        {
            if (AgreementStatus == AgreementStatus.Failed) return false;

            // The first reply alone decides acceptance; later replies are only compared with it.
            if (ReceivedContract == null) return AcceptFirstContract(contract);

            // We could rewrite this to just return true here, since later contracts override earlier
            // ones, but we assume that we'll only receive one reply per negotiation.

            if (!contract.Equals(ReceivedContract))
            {
                // A differing later contract forces Failed, even when the existing agreement was
                // Agreed.
                HideDisk(TraceEventType.Error, "Reported different contracts ({0} then {1}); cancelling existing agreement.", ReceivedContract, contract);

                ViewBuilder();
            }

            // Equal repeat replies leave the status as is and report whether it is Agreed.
            return AgreementStatus == AgreementStatus.Agreed;
        }

        // After the first reply is received (processed here), subsequently only Get commands and Set responses are accepted.

        private bool AcceptFirstContract(CommsContract contract)
        {
            ReceivedContract = contract;

            return DetermineAcceptance();
        }

        // ACCOUNTING FOR CONSTRAINTS AND DETERMINING WHETHER TO ACCEPT

        // Determine whether we will accept contract.
        private bool DetermineAcceptance()
        {
            try
            {
                if (IsAcceptable(ReceivedContract))
                {
                    AgreementStatus = AgreementStatus.Agreed;

                    return true;
                }

                AgreementStatus = AgreementStatus.Failed;

                return false;
            }
            finally
            {
                // Stop using the contract regardless of success or failure.
                // This also prevents the UI thread returning stale information.

                PrintDrive = null;
            }
        }

        private bool IsAcceptable(CommsContract contract)
        {
            // We can accommodate any device-supported .NET stack requirement.

            Version deviceContractVersion;
            Version highestSupported = ProtocolVersioning.HighestSupportedVersion;

            // Rejects device protocol versions newer than the highest this side supports; older or
            // equal ones pass.
            if (highestSupported.CompareTo(contract.ProtocolVersion) < 0) return false;

            // Specified preference for any device contract, else the wildcard.

            deviceContractVersion = contract.DeviceContractVersion;

            // An empty set means "no preference": only the wildcard device version is accepted,
            // not any version.
            return supportedVersions.Count == 0 ? deviceContractVersion.Equals(wildcardVersion) : supportedVersions.Contains(deviceContractVersion);
        }
        
        public event EventHandler AgreementStatusChanged;

        private void RaiseAgreementStatusChanged()
        {
            EventHandler handler = AgreementStatusChanged;

            handler?.Invoke(this, EventArgs.Empty);
        }
        
        protected override void DisposeRegistry(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    AgreementStatusChanged = null;
                    // Cleared after listeners are removed, so any later CloseDrive or IsAcceptable
                    // call sees an empty set and falls back to the wildcard.
                    supportedVersions.Clear();
                }
            }
            finally
            {
                base.DisposeRegistry(disposing);
            }
        }
    }
}
