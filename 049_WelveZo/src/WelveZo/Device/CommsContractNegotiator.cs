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
    /// <summary>
    /// Negotiates the comms contract: Pending sends the preferred contract, the first contract
    /// received from the device decides Agreed or Failed, and Failed is final.
    /// </summary>
    internal sealed class CommsContractNegotiator : DeviceComponent, INegotiatesCommsContract, IProvidesCommsContract
    {
        private CommsContract _provisionalCommsContract;
        private CommsContract _receivedContract;
        private AgreementStatus _agreementStatus;
        private readonly HashSet<Version> _instanceSupportedVersions;

        /// <summary>
        /// Used when the caller gives no supported versions; a received contract must then carry
        /// exactly this version.
        /// </summary>
        private static readonly Version DeviceContractVersion = Version.None;
        private static readonly CommsContract _lowestCommsContract = CommsContract.BuildWithLowestSupportedProtocolVersion(DeviceContractVersion);

        #region Init

        /// <summary>
        /// Initializes a new instance of the <see cref="CommsContractNegotiator" /> class.
        /// </summary>
        /// <param name="supportedVersions">The device contract versions that the caller of the cpi supports.</param>
        public CommsContractNegotiator(HashSet<Version> supportedVersions)
        {
            // Copied so later changes to the caller's set do not alter what this negotiator
            // accepts.
            _instanceSupportedVersions = new HashSet<Version>(supportedVersions);
            // Pending starts with the lowest contract as the provisional offer until the device
            // replies.
            PreferredCommsContract = LowestCommsContract;
        }
        #endregion
        #region *** Provisional Contract ***
        #region Provisional contract property

        /// <summary>
        /// Gets or sets the preferred comms contract to be sent unilaterally to the device.
        /// </summary>
        public CommsContract PreferredCommsContract
        {
            get { return _provisionalCommsContract; }
            private set
            {
                _provisionalCommsContract = value;
                // Null is logged as "none" because the provisional contract is cleared after
                // agreement or failure.
                Trace(TraceEventType.Verbose, "Changed to provisional contract {0}.", (object)_provisionalCommsContract ?? "none");
            }
        }
        #endregion #region Provisional contract property
        #endregion #region Provisional Contract
        #region Received Contract

        /// <summary>
        /// Received comms contract from the device, if any.
        /// </summary>
        public CommsContract ReceivedContract
        {
            get { return _receivedContract; }
            private set
            {
                // Throws if assigned null; callers pass only a received contract.
                if (value.Equals(_receivedContract))
                {
                    return;
                }
                _receivedContract = value;
            }
        }
        #endregion #region Received Contract
        #region IProvidesCommsContract implementation

        CommsContract IProvidesCommsContract.Contract
        {
            get
            {
                // Reads the status once per call: Pending gives the provisional contract, Agreed
                // the device's contract, Failed null.
                switch (AgreementStatus)
                {
                    case AgreementStatus.Pending:
                        return PreferredCommsContract;
                    case AgreementStatus.Agreed:
                        return ReceivedContract;
                    case AgreementStatus.Failed:
                        return null;
                    default:
                        throw new NotSupportedException();
                }
            }
        }
        #endregion
        #region Lowest preferred comms contract

        /// <summary>
        /// Gets the lowest most long-standing comms contract supported by this device.
        /// </summary>
        public CommsContract LowestCommsContract
        {
            get
            {
                if (_instanceSupportedVersions.Count == 0)
                {
                    return _lowestCommsContract;
                }
                // The smallest supported version is chosen, e.g. from {3, 1, 2} the contract is
                // built with version 1.
                return CommsContract.BuildWithLowestSupportedProtocolVersion(_instanceSupportedVersions.OrderBy(v => v).First());
            }
        }
        #endregion
        #region Agreement

        /// <summary>
        /// Gets the agreement comms contract this dante device.
        /// </summary>
        public AgreementStatus AgreementStatus
        {
            get { return _agreementStatus; }
            private set
            {
                // Unchanged assignments neither log nor raise AgreementStatusChanged.
                if (_agreementStatus == value)
                {
                    return;
                }
                _agreementStatus = value;
                OnAgreementStatusChanged();
            }
        }
        #endregion #region Agreement
        #region Logging

        /// <summary>
        /// Log a message based on the state of <see cref="AgreementStatus" /> and raise <see cref="AgreementStatusChanged" />.
        /// </summary>
        private void OnAgreementStatusChanged()
        {
            switch (AgreementStatus)
            {
                case AgreementStatus.Agreed:
                    Trace(TraceEventType.Verbose, "Agreed PRIRORA ConMon Protocol contract with Dante device \"{0}\" ({1}).", DeviceName, ReceivedContract);
                    break;
                case AgreementStatus.Failed:
                    Trace(TraceEventType.Warning, "Failed to agree PRIRORA ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}.", DeviceName, (object)ReceivedContract ?? "none", _instanceSupportedVersions.Count > 0 ? EnumerableExtensions.AsString(_instanceSupportedVersions, false, false, ",") : "(none specified)", (object)PreferredCommsContract ?? "none");
                    break;
                case AgreementStatus.Pending:
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
            // Raised after logging for each status, including a return to Pending.
            OnAgreedContractAvailable();
        }
        #endregion
        #region Supported versions

        /// <summary>
        /// Gets the device contract versions that this device provider supports.
        /// </summary>
        public HashSet<Version> SupportedDeviceContractVersions
        {
            // Returns a copy so callers cannot change the set used for matching.
            get { return new HashSet<Version>(_instanceSupportedVersions); } // defensive copy
        }
        #endregion
        #region Sending contract

        /// <summary>
        /// Marks the contract agreement as failed.
        /// </summary>
        /// <returns><see langword="true" /> if the agreement status changed, otherwise <see langword="false" />.</returns>
        public bool SendFailed()
        {
            if (AgreementStatus == AgreementStatus.Failed)
            {
                return false;
            }
            AgreementStatus = AgreementStatus.Failed;
            // Cleared after the status change, so handlers of AgreementStatusChanged still see the
            // provisional contract.
            PreferredCommsContract = null;
            return true;
        }
        #endregion
        #region Receiving contract

        /// <summary>
        /// Receive contract action, to determine whether the contracts match
        /// </summary>
        /// <param name="receivedContract">The contract received from the device.</param>
        /// <returns>True if the contract received from device match.</returns>
        public bool CheckReceivedContract(CommsContract receivedContract)
        {
            // Failed is terminal; later contracts are ignored.
            if (AgreementStatus == AgreementStatus.Failed)
            {
                return false;
            }
            if (ReceivedContract == null)
            {
                return OnReceivedContract(receivedContract);
            }
            // A different contract from the device after the first one cancels the agreement
            // rather than replacing it.
            if (!receivedContract.Equals(ReceivedContract))
            {
                Trace(TraceEventType.Error, "Reported different contracts ({0} then {1}); cancelling existing agreement.", ReceivedContract, receivedContract);
                SendFailed();
            }
            return AgreementStatus == AgreementStatus.Agreed;
        }
        /// <summary>
        /// Handle comms contract received from the device.
        /// </summary>
        /// <param name="receivedContract">The contract received from the device.</param>
        /// <returns>True if the contract received from device match.</returns>
        private bool OnReceivedContract(CommsContract receivedContract)
        {
            ReceivedContract = receivedContract;
            return CheckContractMatch();
        }
        /// <summary>
        /// Determines whether Dante supports this contract and part of contracts this facade supports.
        /// </summary>
        /// <returns><see langword="true" /> if the contract is supported.</returns>
        private bool CheckContractMatch()
        {
            try
            {
                if (IsValidContractInstance(ReceivedContract))
                {
                    AgreementStatus = AgreementStatus.Agreed;
                    return true;
                }
                else
                {
                    AgreementStatus = AgreementStatus.Failed;
                    return false;
                }
            }
            finally
            {
                // Runs in finally so the provisional offer is dropped whether the result is
                // Agreed, Failed or an exception.
                PreferredCommsContract = null;
            }
        }
        /// <summary>
        /// Consults on whether Dante supports this contract and part of contracts this facade supports.
        /// </summary>
        /// <param name="receivedContract">The contract received from the device.</param>
        /// <returns><see langword="true" /> if the contract is supported.</returns>
        private bool IsValidContractInstance(CommsContract receivedContract)
        {
            var minimumContractVersion = ProtocolVersioning.HighestSupportedVersion;
            // Rejects a contract whose protocol version is above the highest this side supports;
            // any lower version passes this check.
            if (minimumContractVersion.CompareTo(receivedContract.ProtocolVersion) < 0)
            {
                return false;
            }
            var userSuppliedBackLogVersion = receivedContract.DeviceContractVersion;
            if (_instanceSupportedVersions.Count == 0)
            {
                // With no versions supplied, only the default device contract version is accepted.
                return userSuppliedBackLogVersion.Equals(DeviceContractVersion);
            }
            return _instanceSupportedVersions.Contains(userSuppliedBackLogVersion);
        }
        #endregion
        #region Agreement status event

        /// <summary>
        /// Raised whenever the contract agreement status changes.
        /// </summary>
        public event EventHandler AgreementStatusChanged;

        /// <summary>
        /// Raises the <see cref="AgreementStatusChanged" /> event.
        /// </summary>
        private void OnAgreedContractAvailable()
        {
            var handler = AgreementStatusChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Cleanup

        /// <summary>
        /// Release resources. Overrides should also delegate to base.
        /// </summary>
        /// <param name="disposing">Whether managed resources are being released.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    AgreementStatusChanged = null;
                    // Clearing the set after disposal makes LowestCommsContract fall back to the
                    // default contract.
                    _instanceSupportedVersions.Clear();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
