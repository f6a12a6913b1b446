using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Device
{
    // The communications contract for a device.
    internal sealed class ConfigDesignerEditorSerializer : LineTokenEditorSerializer, INegotiatesCommsContract,
    IProvidesCommsContract
    {
        #region Construction, disposal

        /// <summary>
        /// Constructs a contract container for a device.
        /// <param name="supportedVersions">Supported versions; not null, may be empty.</param>
        /// </summary>
        public ConfigDesignerEditorSerializer(HashSet<Version> supportedVersions)
        {
            // The set is copied, so later changes by the caller do not affect negotiation, and
            // disposal clears only this copy.
            m_supportedVersions = new HashSet<Version>(supportedVersions);
            // Set in the constructor so a provisional contract exists while status is Pending, its
            // default value.
            ExitDisk = BatchBuildXmlFile;
        }

        #endregion

        #region INegotiatesCommsContract

        /// <summary>
        /// Gets the current provisional communications contract.
        /// </summary>
        /// <value>The comms contract.</value>
        public CommsContract ExitDisk
        {
            get => m_provisionalContract;
            private set
            {
                m_provisionalContract = value;
                SortGroup(TraceEventType.Verbose, "Changed to provisional contract {0}.", m_provisionalContract ?? (object) "none");
            }
        }

        /// <summary>
        /// Gets the agreed provisionalContract.
        /// </summary>
        /// <value>The agreed provisionalContract, or null if not agreed.</value>
        public CommsContract ReceivedContract
        {
            get => m_agreedContract;
            private set
            {
                // Throws if value is null, so the agreed contract can be set but never cleared
                // back to null.
                if (value.Equals(m_agreedContract))
                {
                    return;
                }

                m_agreedContract = value;
            }
        }

        #endregion

        #region IProvidesCommsContract

        CommsContract IProvidesCommsContract.Contract
        {
            get
            {
                // Pending yields the provisional contract, Agreed the received one, and Failed
                // null, so callers must handle a missing contract.
                switch (AgreementStatus)
                {
                    case AgreementStatus.Pending:
                        return ExitDisk;

                    case AgreementStatus.Agreed:
                        return ReceivedContract;

                    case AgreementStatus.Failed:
                        return null;
                }

                throw new NotSupportedException();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gets the provisional provisionalContract object. If agreed the returned provisionalContract has the agreed Protocol and Device version against supporting it.
        /// </summary>
        /// <value>The comms provisionalContract.</value>
        public CommsContract BatchBuildXmlFile
        {
            get
            {
                if (m_supportedVersions.Count == 0)
                {
                    // With no versions configured, the provisional contract falls back to the 0.0
                    // version, matching IsContractSupported, which then accepts only 0.0.
                    return InitialContract;
                }

                // With versions configured, the provisional contract starts from the lowest one,
                // using the natural order of Version.
                return CommsContract.BuildWithLowestSupportedProtocolVersion(m_supportedVersions.OrderBy(l => l).First());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the contract was successfully negotiated with a Dante device.
        /// </summary>
        /// <value><see cref="AgreementStatus.Pending"/> if the provisionalContract is still being negotiated;
        /// <see cref="AgreementStatus.Agreed"/> if successfully agreed a provisionalContract;
        /// <see cref="AgreementStatus.Failed"/> if failed to agree a provisionalContract.</value>
        public AgreementStatus AgreementStatus
        {
            get => m_agreementStatus;
            private set
            {
                if (m_agreementStatus == value)
                    return;

                m_agreementStatus = value;
                OnAgreementStatusUpdated();
            }
        }

        private void OnAgreementStatusUpdated()
        {
            switch (AgreementStatus)
            {
                case AgreementStatus.Agreed:
                    SortGroup(TraceEventType.Verbose, "Agreed Fabrikam ConMon Protocol contract with Dante device \"{0}\" ({1}).",
                        FreeServer, ReceivedContract);
                    // Agreed and Failed both fall through to Pending after logging so that every
                    // change raises AgreementStatusChanged exactly once.
                    goto case AgreementStatus.Pending;

                case AgreementStatus.Failed:
                    SortGroup(TraceEventType.Warning,
                        "Failed to agree Fabrikam ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}.",
                        FreeServer, ReceivedContract ?? (object) "none",
                        m_supportedVersions.Count > 0
                            ? m_supportedVersions.AsString(false, false, ",")
                            : "(none specified)",
                        ExitDisk ?? (object) "none");
                    goto case AgreementStatus.Pending;

                case AgreementStatus.Pending:
                    RaiseAgreementStatusChanged();
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gets a collection of <see cref="DeviceVendorVersion"/>s that clients support for the device they represent.
        /// </summary>
        public HashSet<Version> SupportedDeviceContractVersions => new HashSet<Version>(m_supportedVersions);

        /// <summary>
        /// Reports a failed contract negotiation.
        /// </summary>
        /// <returns>True if this translates to a change in state (from <see cref="AgreementStatus.Pending"/> to <see cref="AgreementStatus.Failed"/>), false if no change of state occurs due to the state already failed.</returns>
        public bool AddComponent()
        {
            if (AgreementStatus == AgreementStatus.Failed)
                return false;

            // The status is set before the provisional contract is cleared, so Failed handlers,
            // including the abort in the device state, log the provisional contract while it is
            // still set.
            AgreementStatus = AgreementStatus.Failed;

            ExitDisk = null;

            return true;
        }

        /// <summary>
        /// Reports an agreed contract.
        /// </summary>
        /// <param name="contract">Comms contract; not null.</param>
        /// <returns>True if this translates to a change in state (from <see cref="AgreementStatus.Pending"/> to <see cref="AgreementStatus.Agreed"/>), false if no change of state occurs due to the state already failed, and false if the agreed contract <paramref name="contract"/> is different from a previous contract which will result in a failed contract.</returns>
        public bool SaveEditor(CommsContract contract)
        {
            // Check if this device contract already failed us.
            if (AgreementStatus == AgreementStatus.Failed)
            {
                return false;
            }

            // Check if this device has communicated before.
            if (ReceivedContract == null)
            {
                return AgreeContract(contract);
            }

            // Bad situation if new contract doesn't match old contract.
            if (!contract.Equals(m_agreedContract))
            {
                SortGroup(TraceEventType.Error,
                    "Reported different contracts ({0} then {1}); cancelling existing agreement.",
                    m_agreedContract, contract);
                AddComponent();
            }

            // Already agreed contract.
            return AgreementStatus == AgreementStatus.Agreed;
        }

        private bool AgreeContract(CommsContract contract)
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
                // The provisional contract is cleared whether or not agreement succeeded, since
                // the received contract now stands in its place.
                ExitDisk = null;
            }
        }

        private bool IsContractSupported(CommsContract contract)
        {
            // Check that the Dante device's ConMon protocol version (ServerVersion) is supported by this implementation.
            if (ProtocolVersioning.HighestSupportedVersion.CompareTo(contract.ProtocolVersion) < 0) return false;

            Version deviceVersion = contract.DeviceContractVersion;

            // Initiator doesn't care what version Dante device supports?
            if (m_supportedVersions.Count == 0)
            {
                return deviceVersion.Equals(MajorVersion0MinorVersion0);
            }

            // Check that we support the Dante device communications versions.
            return m_supportedVersions.Contains(deviceVersion);
        }

        #endregion

        #region Events

        public event EventHandler AgreementStatusChanged;

        private void RaiseAgreementStatusChanged()
        {
            AgreementStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void ClearOptions(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    AgreementStatusChanged = null;
                    m_supportedVersions.Clear();
                }
            }
            finally
            {
                base.ClearOptions(disposing);
            }
        }

        #endregion

        #region Constants, fields, properties and enumerations

        private static readonly Version MajorVersion0MinorVersion0 = Version.None;

        /// <summary>
        /// Gets the initial <see cref="CommsContract"/> comprised of the first (default) version.
        /// </summary>
        /// <value>The initial comms contract.</value>
        private static readonly CommsContract InitialContract =
            CommsContract.BuildWithLowestSupportedProtocolVersion(MajorVersion0MinorVersion0);

        private readonly HashSet<Version> m_supportedVersions;
        private CommsContract m_provisionalContract;
        private CommsContract m_agreedContract;
        private AgreementStatus m_agreementStatus;

        #endregion
    }
}
