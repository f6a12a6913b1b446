/*
 * Negotiates a comms contract with a device and reports the outcome through AgreementStatus and
 * the AgreementStatusChanged event. Until the device reports a contract, the status stays as
 * initialised and IProvidesCommsContract.Contract hands out a provisional contract built from the
 * lowest locally supported device contract version. The first contract passed to CopyDialog is
 * checked against the local protocol and device contract versions, which moves the status to
 * Agreed or Failed and clears the provisional contract. A later report that differs from the first
 * one cancels an agreement, and Failed is never left again in this class.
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
    internal sealed class TextFileSettingsSymbolSite : DeploymentTokenSymbolSite, INegotiatesCommsContract, IProvidesCommsContract
    {
        /// <summary>
        /// Set from DetachTemplate on construction; nulled once a received contract has been judged
        /// or the agreement is cancelled.
        /// </summary>
        private CommsContract _provisionalContract;

        /// <summary>
        /// Holds the first contract reported by the device; CopyDialog compares every later report
        /// against it instead of replacing it.
        /// </summary>
        private CommsContract _receivedContract;
        private AgreementStatus _agreementStatus;

        /// <summary>
        /// The versions supported by this implementation with respect to contract structures and encapsulated data.
        /// </summary>
        private readonly HashSet<Version> _supportedDeviceContractVersions;
        private EventHandler _agreementStatusChanged;

        public TextFileSettingsSymbolSite(HashSet<Version> supportedDeviceContractVersions)
        {
            // Dereference supported contracts, to prevent mutation of that parameter.
            _supportedDeviceContractVersions = new HashSet<Version>(supportedDeviceContractVersions);

            // Gives Contract a value to return while the status is Pending, before the device has
            // reported anything.
            ChangeAction = DetachTemplate;
        }

        private static readonly Version versionToken = Version.None;
        /// <summary>
        /// Static initialisers run in textual order, so versionToken is already set when this line
        /// reads it.
        /// </summary>
        private static readonly CommsContract activePath = CommsContract.BuildWithLowestSupportedProtocolVersion(versionToken);

        /// <summary>
        /// The provisional contract.
        /// </summary>
        public CommsContract ChangeAction
        {
            get => _provisionalContract;

            private set
            {
                _provisionalContract = value;
                HideResource(TraceEventType.Verbose, "Changed to provisional contract {0}.", (object)_provisionalContract ?? "none");
            }
        }

        /// <summary>
        /// The Contract received from the device.
        /// </summary>
        public CommsContract ReceivedContract
        {
            get => _receivedContract;

            private set
            {
                if (value.Equals(_receivedContract))
                {
                    return;
                }

                _receivedContract = value;
            }
        }

        CommsContract IProvidesCommsContract.Contract
        {
            get
            {
                // Agreed exposes what the device reported, Pending exposes the local proposal, and
                // Failed exposes null, so callers must handle a null contract.
                switch (AgreementStatus)
                {
                    case AgreementStatus.Agreed: return ReceivedContract;
                    case AgreementStatus.Failed: return null;
                    case AgreementStatus.Pending: return ChangeAction;
                    default: throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// The probable or definite supported comms contract.
        /// </summary>
        public CommsContract DetachTemplate
        {
            get
            {
                // With an empty set nothing narrows the choice, so the shared Version.None
                // contract is proposed.
                if (_supportedDeviceContractVersions.Count == 0)
                {
                    return activePath;    // nothing verified yet; proposed contract
                }

                // Picks the smallest version under Version's ordering; for example, a set holding
                // 2 and 3 gives a contract built from 2.
                return CommsContract.BuildWithLowestSupportedProtocolVersion(
                    _supportedDeviceContractVersions
                        .OrderBy(s => s)
                        .First());
            }
        }

#pragma warning disable SA1401
        public AgreementStatus AgreementStatus
        {
            get => _agreementStatus;

            private set
            {
                if (_agreementStatus == value)
                {
                    return;
                }

                _agreementStatus = value;
                // Listeners are notified only on a real change, because the setter returns early
                // when the value is unchanged.
                OnAgreementStatusChanged();
            }
        }

        private void OnAgreementStatusChanged()
        {
            switch (AgreementStatus)
            {
                case AgreementStatus.Agreed: HideResource(TraceEventType.Verbose, "Agreed PRIRORA ConMon Protocol contract with Dante device \"{0}\" ({1}).", AttachControl, ReceivedContract); break;

                case AgreementStatus.Failed: HideResource(TraceEventType.Warning, "Failed to agree PRIRORA ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}.", AttachControl, (object)ReceivedContract ?? "none", _supportedDeviceContractVersions.Count > 0 ? _supportedDeviceContractVersions.AsString(false, false, ",", null, null) : "(none specified)", (object)ChangeAction ?? "none"); break;

                case AgreementStatus.Pending: break;

                default: throw new ArgumentOutOfRangeException();
            }

            // DiskDictionarySymbolSite subscribes to this event and aborts its validation when it
            // sees Failed.
            _agreementStatusChanged?.Invoke(this, EventArgs.Empty);
        }
#pragma warning restore SA1401

        /// <summary>
        /// Returns a new set each time, so callers cannot alter the versions used by FreeReference.
        /// </summary>
        public HashSet<Version> SupportedDeviceContractVersions => new HashSet<Version>(_supportedDeviceContractVersions);

        public bool CleanLine()
        {
            // Returns false when the agreement had already failed, so a repeated cancellation logs
            // and notifies nothing.
            if (AgreementStatus == AgreementStatus.Failed)
            {
                return false;
            }

            AgreementStatus = AgreementStatus.Failed;
            ChangeAction = null;

            return true;
        }

        public bool CopyDialog(CommsContract contractReceived)
        {
            if (AgreementStatus == AgreementStatus.Failed)
            {
                return false;
            }

            // The first report is judged immediately; this is the only path that can reach Agreed.
            if (ReceivedContract is null)
            {
                return ProcessNetwork(contractReceived);
            }

            // Example: a first report X reaches Agreed, a second X returns true, and a later Y
            // logs this error and moves to Failed.
            if (!contractReceived.Equals(ReceivedContract))
            {
                HideResource(
                    TraceEventType.Error,
                    "Reported different contracts ({0} then {1}); cancelling existing agreement.",
                    ReceivedContract,
                    contractReceived);

                CleanLine();
            }

            // A matching report returns true only if the first report was accepted.
            return AgreementStatus == AgreementStatus.Agreed;
        }

        private bool ProcessNetwork(CommsContract contractReceived)
        {
            ReceivedContract = contractReceived;
            return DisposeConfig();
        }

        private bool DisposeConfig()
        {
            try
            {
                // Sets Agreed or Failed from the support check, and the finally block clears the
                // provisional contract in both cases.
                return FreeReference(ReceivedContract)
                    ? AgreedToCompress()
                    : RejectedContract();
            }
            finally
            {
                ResetProposedContract();
            }
        }

        private bool FreeReference(CommsContract contractReceived)
        {
            var mySupportContract = ProtocolVersioning.HighestSupportedVersion;

            // Rejects any contract whose protocol version is newer than the highest one this side
            // supports.
            if (mySupportContract.CompareTo(contractReceived.ProtocolVersion) < 0)
            {
                return false;
            }

            var deviceContract = contractReceived.DeviceContractVersion;

            if (_supportedDeviceContractVersions.Count == 0)
            {
                // With no declared versions, only Version.None is accepted.
                return deviceContract.Equals(versionToken); // last resort: version none is only one we both support
            }

            return _supportedDeviceContractVersions.Contains(deviceContract);
        }

        private void ResetProposedContract()
        {
            ChangeAction = null;
        }

        private bool RejectedContract()
        {
            AgreementStatus = AgreementStatus.Failed;
            return false;
        }

        private bool AgreedToCompress()
        {
            AgreementStatus = AgreementStatus.Agreed;
            return true;
        }

        public event EventHandler AgreementStatusChanged
        {
            add => _agreementStatusChanged += value;
            remove => _agreementStatusChanged -= value;
        }

        protected override void UncheckSelection(bool popFrame)
        {
            try
            {
                if (popFrame)
                {
                    _agreementStatusChanged = null;

                    // After this, DetachTemplate falls back to the Version.None contract and
                    // FreeReference accepts only Version.None.
                    _supportedDeviceContractVersions.Clear();
                }
            }
            finally
            {
                base.UncheckSelection(popFrame);
            }
        }
    }
}
