using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// Allows a PRIRORA ConMon Protocol vendor provider to establish a contract with a device.
    /// </summary>
    internal sealed class NegotiatedContractInfo : DisposableBase, INegotiatesCommsContract, IProvidesCommsContract
    {
        private CommsContract m_provisionalContract;
        private CommsContract m_receivedContract;
        private AgreementStatus m_agreementStatus;
        private readonly HashSet<Version> m_supportedDeviceContractVersions;

        private static readonly Version s_noContractDeviceContractVersion = Version.None;
        private static readonly CommsContract s_noContract = CommsContract.BuildWithLowestSupportedProtocolVersion(s_noContractDeviceContractVersion);

        /// <summary>
        /// Initializes a new instance of the <see cref="NegotiatedContractInfo" /> class.
        /// </summary>
        public NegotiatedContractInfo(HashSet<Version> supportedDeviceContractVersions)
        {
            // The set is copied, so later changes to the caller's set do not affect negotiation.
            m_supportedDeviceContractVersions = new HashSet<Version>(supportedDeviceContractVersions);
            // Starts Pending (the default enum value) with the lowest supported device contract
            // version as the provisional contract.
            ProvisionalContract = NegotiateContract;
        }

        /// <summary>
        /// The initial negotiated comms contract based on the lowest supported protocol version and device contract version.
        /// </summary>
        public CommsContract ProvisionalContract
        {
            get { return m_provisionalContract; }
            private set
            {
                m_provisionalContract = value;
                Trace(TraceEventType.Verbose, "Changed to provisional contract {0}.", (object)m_provisionalContract ?? "none");
            }
        }

        /// <summary>
        /// The actual contract received from the device, which may be different to that originally negotiated.
        /// </summary>
        public CommsContract ReceivedContract
        {
            get { return m_receivedContract; }
            private set
            {
                // value is used without a null check, so a null contract here throws.
                if (value.Equals(m_receivedContract)) { return; }
                m_receivedContract = value;
            }
        }

        /// <summary>
        /// The current comms contract, which will be the provisional contract until the negotiation has completed, then the device-provided contract afterwards.
        /// </summary>
        CommsContract IProvidesCommsContract.Contract
        {
            get
            {
                // The contract goes null once agreement fails, and DeviceState treats that as a
                // signal to stop sending.
                switch (AgreementStatus)
                {
                    case AgreementStatus.Pending:
                        return ProvisionalContract;
                    case AgreementStatus.Agreed:
                        return ReceivedContract;
                    case AgreementStatus.Failed:
                        return null;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        public CommsContract NegotiateContract
        {
            get
            {
                // With no supported versions, the provisional contract carries Version.None, which
                // IsSupported then expects back from the device.
                if (m_supportedDeviceContractVersions.Count == 0) { return s_noContract; }
                // Example: supported {3, 1, 2} gives a provisional contract with device contract
                // version 1.
                var preferredContractVersion = m_supportedDeviceContractVersions.OrderBy(v => v).First(); // prefer lower versions at this stage.
                return CommsContract.BuildWithLowestSupportedProtocolVersion(preferredContractVersion);
            }
        }

        public AgreementStatus AgreementStatus
        {
            get { return m_agreementStatus; }
            private set
            {
                if (m_agreementStatus == value) { return; }
                m_agreementStatus = value;
                TraceStatus();
            }
        }

        /// <summary>
        /// Called whenever the status changes.
        /// Outputs suitable log messages and raises <see cref="AgreementStatusChanged"/>.
        /// </summary>
        private void TraceStatus()
        {
            switch (AgreementStatus)
            {
                case AgreementStatus.Agreed:
                    Trace(TraceEventType.Information, "Agreed PRIRORA ConMon Protocol contract with Dante device \"{0}\" ({1}).", DeviceName, ReceivedContract);
                    // Each status change raises the event exactly once, because the
                    // AgreementStatus setter returns early on equal values.
                    OnAgreementStatusChanged();
                    break;
                case AgreementStatus.Failed:
                    Trace(TraceEventType.Warning, "Failed to agree PRIRORA ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}.",
                        DeviceName, (object)ReceivedContract ?? "none", m_supportedDeviceContractVersions.Count > 0 ? m_supportedDeviceContractVersions.AsString(false, false, ",") : "(none specified)", (object)ProvisionalContract ?? "none");
                    OnAgreementStatusChanged();
                    break;
                case AgreementStatus.Pending:
                    OnAgreementStatusChanged();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gets the set of supported device contract versions.
        /// </summary>
        public HashSet<Version> SupportedDeviceContractVersions { get { return new HashSet<Version>(m_supportedDeviceContractVersions); } }

        /// <summary>
        /// Called when a timeout elapses whilst we are still waiting for a reply from the device.
        /// Cancels the contract negotiation, marking it as failed.
        /// </summary>
        public bool OnTimeout()
        {
            // Failed is terminal: a second timeout or any later contract is ignored.
            if (AgreementStatus == AgreementStatus.Failed) { return false; }
            AgreementStatus = AgreementStatus.Failed;
            // Once failed, the provisional contract is dropped, so Contract and the failure log
            // both show it as absent.
            ProvisionalContract = null;
            return true;
        }

        /// <summary>
        /// Specifies the comms contract we should use with this device.
        /// </summary>
        public bool ReceiveContract(CommsContract contract)
        {
            // A contract received after a failure is never accepted, so the agreement cannot come
            // back.
            if (AgreementStatus == AgreementStatus.Failed) { return false; }
            if (ReceivedContract == null)
            {
                return TryAgreeContract(contract);
            }
            // A device that reports a second, different contract makes the existing agreement
            // fail; repeating the same one keeps it.
            if(!contract.Equals(ReceivedContract))
            {
                Trace(TraceEventType.Error, "Reported different contracts ({0} then {1}); cancelling existing agreement.", ReceivedContract, contract);
                OnTimeout();
            }
            return AgreementStatus == AgreementStatus.Agreed;
        }

        private bool TryAgreeContract(CommsContract contract)
        {
            ReceivedContract = contract;
            var result = TryCheckStatus();
            return result;
        }

        private bool TryCheckStatus()
        {
            try
            {
                if (IsSupported(ReceivedContract))
                {
                    AgreementStatus = AgreementStatus.Agreed;
                    return true;
                }
                AgreementStatus = AgreementStatus.Failed;
                return false;
            }
            finally
            {
                // Runs on success and on failure, so the provisional contract is only in use while
                // the status is Pending.
                ProvisionalContract = null;
            }
        }

        private bool IsSupported(CommsContract commsContract)
        {
            var responderLowestSupportedProtocolVersion = commsContract.ProtocolVersion;
            var originatorHighestSupportedProtocolVersion = ProtocolVersioning.HighestSupportedVersion;
            // Rejected only when the device's lowest protocol version is above our highest; for
            // example, ours 2 against theirs 3 fails, while ours 3 against theirs 2 passes.
            if (originatorHighestSupportedProtocolVersion.CompareTo(responderLowestSupportedProtocolVersion) < 0) { return false; }

            var deviceVersion = commsContract.DeviceContractVersion;
            // With no supported versions listed, only a device that reports Version.None matches.
            if (m_supportedDeviceContractVersions.Count == 0) { return deviceVersion.Equals(s_noContractDeviceContractVersion); }
            return m_supportedDeviceContractVersions.Contains(deviceVersion);
        }

        /// <summary>
        /// Occurs when the agreement status changes.
        /// </summary>
        public event EventHandler AgreementStatusChanged;

        /// <summary>
        /// Raises the <see cref="AgreementStatusChanged"/> event.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "We may want to use methods too in future.")]
        private void OnAgreementStatusChanged()
        {
            AgreementStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    AgreementStatusChanged = null;
                    m_supportedDeviceContractVersions.Clear();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
} // namespace WelveZo.Device
