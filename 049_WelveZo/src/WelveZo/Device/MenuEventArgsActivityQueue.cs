/*
 * Negotiates a communications contract with a device: it starts from a provisional contract built
 * from the lowest configured device-contract version, then checks the first contract the device
 * reports against the highest locally supported protocol version and the configured version set.
 * Status moves from Pending to Agreed or Failed, and Failed is final because ToggleControl and
 * UpdateServer both stop once it is reached. Each real status change passes a trace message to
 * ReduceIcon and then raises AgreementStatusChanged. The Contract property returns the provisional
 * contract, the received one, or null, depending on the status.
 */
namespace PRIRORA.WelveZo.Device {
    using System;
    using System.Collections.Generic;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.UtilsLib;
    using Version = PRIRORA.WelveZo.Version;

    internal sealed class MenuEventArgsActivityQueue : BookmarkResolverActivityQueue, INegotiatesCommsContract, IProvidesCommsContract
    {
        /// <summary>
        /// The caller's set is copied, so later changes to it leave the supported versions
        /// unchanged. The provisional contract is computed from the copy at once, so it exists
        /// before any device response arrives.
        /// </summary>
        public MenuEventArgsActivityQueue(HashSet<Version> userOptions)
        {
            m_SupportedDeviceContractVersions = new HashSet<Version>(userOptions);
            ProvisionalCommsContract = ProvisionalCommsContractIfAgreementPending;
        }

        /// <summary>
        /// When no versions are configured, Version.None serves both as the base of the fallback
        /// provisional contract and as the only device-contract version
        /// ContractAgreedWithContractEnforcer will accept.
        /// </summary>
        private static readonly Version LowestContractVersion = Version.None;
        private static readonly CommsContract ProvisionalCommsContractIfResponsesUnavailable = CommsContract.BuildWithLowestSupportedProtocolVersion(LowestContractVersion);
        private CommsContract m_ProvisionalCommsContract; private readonly HashSet<Version> m_SupportedDeviceContractVersions; private CommsContract m_ReceivedContract; private AgreementStatus m_AgreementStatus;

        public CommsContract ProvisionalCommsContract {
            get => m_ProvisionalCommsContract;
            private set {
                m_ProvisionalCommsContract = value;
                ReduceIcon(System.Diagnostics.TraceEventType.Verbose, "Changed to provisional contract {0}.", new object[] { (object)m_ProvisionalCommsContract ?? "none" });
            }
        }
        public CommsContract ReceivedContract {
            get => m_ReceivedContract;
            private set {
                // Assigning a contract equal to the current one is ignored.
                if(value.Equals(m_ReceivedContract)) return;
                m_ReceivedContract = value;
            }
        }
        CommsContract IProvidesCommsContract.Contract {
            get {
                // Any status value other than the three handled below throws
                // NotSupportedException.
                switch(AgreementStatus) {
                    case AgreementStatus.Pending: return ProvisionalCommsContract;
                    case AgreementStatus.Agreed: return ReceivedContract;
                    case AgreementStatus.Failed: return null;
                    default: throw new NotSupportedException();
                } } }
        /// <summary>
        /// The smallest configured version is found by sorting ascending and taking the first. For
        /// example, {3, 1, 2} yields a contract built from 1, and an empty set yields the
        /// Version.None fallback. The value is rebuilt on every read.
        /// </summary>
        public CommsContract ProvisionalCommsContractIfAgreementPending {
            get {
                if(m_SupportedDeviceContractVersions.Count == 0)
                    return ProvisionalCommsContractIfResponsesUnavailable;
                CommsContract NextProvisionalCommsContract(Version supportedDeviceContractVersion) => CommsContract.BuildWithLowestSupportedProtocolVersion(supportedDeviceContractVersion);
                return NextProvisionalCommsContract(System.Linq.Enumerable.First(System.Linq.Enumerable.OrderBy(m_SupportedDeviceContractVersions, v => v)));
            }
        }
        public AgreementStatus AgreementStatus {
            get => m_AgreementStatus;
            private set {
                // Without this guard, repeating a status would raise the event again. Setting
                // Failed twice notifies subscribers only once.
                if(m_AgreementStatus == value) return;
                m_AgreementStatus = value;
                RaiseAgreementStatusChanged();
            }
        }
        /// <summary>
        /// The message is traced before subscribers are notified. Pending traces nothing but still
        /// notifies.
        /// </summary>
        private void RaiseAgreementStatusChanged()
        {
            switch(AgreementStatus) {
                case AgreementStatus.Agreed:
                    ReduceIcon(System.Diagnostics.TraceEventType.Verbose, "Agreed PRIRORA ConMon Protocol contract with Dante device \"{0}\" ({1}).", new object[] { EditAction, ReceivedContract });
                    break;
                case AgreementStatus.Failed:
                    ReduceIcon(System.Diagnostics.TraceEventType.Warning, "Failed to agree PRIRORA ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}.", new object[] {
                        EditAction,
                        (object)ReceivedContract ?? "none",
                        m_SupportedDeviceContractVersions.Count > 0 ? m_SupportedDeviceContractVersions.AsString(false, false, ",", null, null) : "(none specified)",
                        (object)ProvisionalCommsContract ?? "none" });
                    break;
                case AgreementStatus.Pending:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            OnAgreementStatusChanged();
        }
        /// <summary>
        /// Returns a copy, so callers cannot alter the negotiator's set.
        /// </summary>
        public HashSet<Version> SupportedDeviceContractVersions => new HashSet<Version>(m_SupportedDeviceContractVersions);

        /// <summary>
        /// Forces failure and returns true only when this call caused it. The status is set before
        /// the provisional contract is cleared, so the Failed trace still reports the old
        /// provisional contract.
        /// </summary>
        public bool ToggleControl()
        {
            if(AgreementStatus == AgreementStatus.Failed) return false; // agreement already failed.
            AgreementStatus = AgreementStatus.Failed;
            ProvisionalCommsContract = null;
            return true;
        }
        /// <summary>
        /// Only the first reported contract is evaluated. Later reports are just compared with it,
        /// and a different one fails the agreement. The result tells whether agreement currently
        /// holds, so a repeated equal report while Agreed returns true.
        /// </summary>
        public bool UpdateServer(CommsContract deviceCommsContract)
        {
            if(AgreementStatus == AgreementStatus.Failed) return false; // agreement already failed.
            if(ReceivedContract == null) return AcceptContract(deviceCommsContract);
            if(!deviceCommsContract.Equals(ReceivedContract)) {
                ReduceIcon(System.Diagnostics.TraceEventType.Error, "Reported different contracts ({0} then {1}); cancelling existing agreement.", new object[] { ReceivedContract, deviceCommsContract });
                ToggleControl();
            }
            return AgreementStatus == AgreementStatus.Agreed;
        }

        private bool AcceptContract(CommsContract commsContract)
        {
            ReceivedContract = commsContract;
            return EnforceContract();
        }

        /// <summary>
        /// The finally block clears the provisional contract on either outcome, even if a
        /// status-change subscriber throws. Because the status is assigned first, the Failed trace
        /// still shows the provisional contract.
        /// </summary>
        private bool EnforceContract()
        {
            try {
                if(ContractAgreedWithContractEnforcer(ReceivedContract)) {
                    AgreementStatus = AgreementStatus.Agreed;
                    return true; }
                AgreementStatus = AgreementStatus.Failed;
                return false;
            }
            finally {
                ProvisionalCommsContract = null;
            }
        }

        /// <summary>
        /// A device protocol version above ours is rejected. For example, with ours at 2, theirs at
        /// 3 fails and 2 or lower passes. The device-contract version must then appear in the
        /// configured set, or equal Version.None when the set is empty.
        /// </summary>
        private bool ContractAgreedWithContractEnforcer(CommsContract deviceCommsContract)
        {
            Version ourProtocolVersion = ProtocolVersioning.HighestSupportedVersion, theirProtocolVersion = deviceCommsContract.ProtocolVersion;
            if(ourProtocolVersion.CompareTo(theirProtocolVersion) < 0) return false; // we do not support deviceCommsContract's (higher) protocol version.
            var theirDeviceContractVersion = deviceCommsContract.DeviceContractVersion;
            return m_SupportedDeviceContractVersions.Count == 0 ? theirDeviceContractVersion.Equals(LowestContractVersion) : m_SupportedDeviceContractVersions.Contains(theirDeviceContractVersion);
        }
        #region IDisposable Support

        /// <summary>
        /// Subscribers are dropped and the set is cleared only when appConnected is true. The base
        /// call sits in finally, so it runs even if clearing throws.
        /// </summary>
        protected override void ExitConfig(bool appConnected)
        {
            try {
                if(!appConnected) return;
                AgreementStatusChanged = null;
                m_SupportedDeviceContractVersions.Clear();
            }
            finally {
                base.ExitConfig(appConnected);
            }
        }
        public event EventHandler AgreementStatusChanged;
        private void OnAgreementStatusChanged()
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            var handler = AgreementStatusChanged;
            handler?.Invoke(this, System.EventArgs.Empty);
        }
        #endregion
    }
}
