/*
 * Negotiates a protocol contract with a device and tracks whether agreement is pending, agreed or
 * failed. The constructor copies the device's advertised contract versions and proposes a
 * provisional contract built from the lowest one. DisposeBitmap takes the contract the device
 * reports. The first one is checked against the highest supported protocol version and the
 * advertised versions, which settles the status, and a later, different one aborts through
 * ListFile. Each status change raises AgreementStatusChanged, and IProvidesCommsContract.Contract
 * exposes the provisional contract, the received contract or none, depending on status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;

using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;

using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Device
{
    /// <remarks>
    /// At the time of writing, neither a Dante device shadow object nor the PRIRORA ConMon plugin for it have any state
    /// machine, management of multiple concurrent connections or any way to propagate errors.
    /// 
    /// In theory, a device entry should be demoted to offline status once the PRIRORA ConMon plugin for it object detects
    /// an error—meaning that the device's discovery protocol should kick back in.
    /// </remarks>
    internal sealed class PluginEventArgs : TeltanexCollection, INegotiatesCommsContract, IProvidesCommsContract
    {
        /// <summary>
        /// Fallback provisional contract, returned by UpdateView when the device advertises no
        /// versions.
        /// </summary>
        static readonly Version noVersionSupported = Version.None;
        static readonly CommsContract NoSpecifiedContract =
            CommsContract.BuildWithLowestSupportedProtocolVersion(noVersionSupported);

        private CommsContract _buildCondition;
        private CommsContract _receivedContract;
        private AgreementStatus _agreementStatus;
        /// <summary>
        /// Private copy of the advertised versions, left unchanged after construction except for
        /// being cleared on dispose.
        /// </summary>
        private readonly HashSet<Version> _advertisedVersions;

        public PluginEventArgs(HashSet<Version> advertisedDeviceContractVersions)
        {
            Contract.Requires(advertisedDeviceContractVersions != null);

            // Copying the set keeps later changes to the caller's set from altering the
            // negotiation.
            _advertisedVersions = new HashSet<Version>(advertisedDeviceContractVersions);
            // Only the provisional contract is set here, which also logs it; the status stays at
            // the enum's default value.
            BuildCondition = UpdateView;
        }

        public CommsContract BuildCondition
        {
            get
            {
                return _buildCondition;
            }
            private set
            {
                _buildCondition = value;

                ShowPackage(TraceEventType.Verbose,
                    "Changed to provisional contract {0}.",
                    _buildCondition ?? (object)"none"
                );
            }
        }

        public CommsContract ReceivedContract
        {
            get
            {
                return _receivedContract;
            }
            private set
            {
                // A repeated equal contract leaves the stored one untouched.
                if (value.Equals(_receivedContract))
                {
                    return;  /* duplicate response to Set Contract Request */
                }

                _receivedContract = value;
            }
        }

        CommsContract IProvidesCommsContract.Contract
        {
            get
            {
                // Pending exposes the provisional proposal, Agreed exposes the device's contract
                // and Failed exposes none; any other value throws.
                switch (AgreementStatus)
                {
                    case AgreementStatus.Pending:
                        return BuildCondition;

                    case AgreementStatus.Agreed:
                        return ReceivedContract;

                    case AgreementStatus.Failed:
                        return null;

                    default:
                        throw new NotSupportedException();
                }
            }
        }

        public CommsContract UpdateView
        {
            get
            {
                // Computed on every read. With advertised versions {A, B} where A sorts first, the
                // contract is built from A; with none advertised, the shared contract built from
                // Version.None is returned.
                if (_advertisedVersions.Count == 0)
                {
                    return NoSpecifiedContract;
                }

                return CommsContract.BuildWithLowestSupportedProtocolVersion(
                    _advertisedVersions
                        .OrderBy(_ => _)
                        .First()
                );
            }
        }

        public AgreementStatus AgreementStatus
        {
            get
            {
                return _agreementStatus;
            }
            private set
            {
                // Only a real change reaches AgreementStatusChanging, so the event fires once per
                // transition.
                if (_agreementStatus == value)
                {
                    return;
                }

                _agreementStatus = value;
                AgreementStatusChanging();
            }
        }

        private void AgreementStatusChanging()
        {
            // Agreed and Failed log first, then jump to the Pending case, so every transition
            // raises AgreementStatusChanged once.
            switch (AgreementStatus)
            {
                case AgreementStatus.Agreed:
                    ShowPackage(
                        TraceEventType.Information,
                        "Agreed PRIRORA ConMon Protocol contract with Dante device \"{0}\" ({1}).",
                        HideEmulator,
                        ReceivedContract
                    );
                    goto case AgreementStatus.Pending;

                case AgreementStatus.Failed:
                    // This runs before the caller clears BuildCondition, so the message still
                    // shows the provisional contract that was on offer.
                    ShowPackage(
                        TraceEventType.Warning,
                        "Failed to agree PRIRORA ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}.",
                        HideEmulator,
                        ReceivedContract ?? (object)"none",
                        _advertisedVersions.Count > 0 ? _advertisedVersions.AsString(false, false, ",") : "(none specified)",
                        BuildCondition ?? (object)"none"
                    );
                    goto case AgreementStatus.Pending;

                case AgreementStatus.Pending:
                    DoStateChanged();
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public HashSet<Version> SupportedDeviceContractVersions
        {
            get
            {
                Contract.Ensures(Contract.Result<HashSet<Version>>() != null);

                // Returns a new set on each call, so callers cannot alter the versions used in
                // negotiation.
                return new HashSet<Version>(_advertisedVersions);
            }
        }

        /// <summary>
        /// Returns true only when this call moved the status to Failed. The status is set before
        /// BuildCondition is cleared, so the failure log still reports the provisional contract.
        /// </summary>
        public bool ListFile()
        {
            if (AgreementStatus == AgreementStatus.Failed)
            {
                /* Contract already aborted. */
                return false;
            }

            AgreementStatus = AgreementStatus.Failed;
            BuildCondition = null;
            return true;
        }

        public bool DisposeBitmap(CommsContract receivedContract)
        {
            if (AgreementStatus == AgreementStatus.Failed)
            {
                return false;
            }

            // With no contract recorded yet, this one decides the agreement outright.
            if (ReferenceEquals(ReceivedContract, null))
            {
                // Proposition for (primary) contract after connection reset/establishment.
                return HandleReceivedKeywords(receivedContract);
            }

            // A contract that differs from the recorded one aborts the agreement, so the method
            // then returns false. A repeat of the same contract only reports whether agreement
            // stands.
            if (! receivedContract.Equals(ReceivedContract))
            {
                ShowPackage(
                    TraceEventType.Error,
                    "Reported different contracts ({0} then {1}); cancelling existing agreement.",
                    ReceivedContract,
                    receivedContract
                );
                ListFile();
            }
            
            return AgreementStatus == AgreementStatus.Agreed;
        }

        private bool HandleReceivedKeywords(CommsContract receivedContract)
        {
            ReceivedContract = receivedContract;
            return CheckArgs();
        }

        private bool CheckArgs()
        {
            // The provisional contract is cleared in finally, after the status change.
            // AgreementStatusChanged handlers therefore still see it set, and it is cleared even
            // if a handler throws.
            try
            {
                if (CheckContext(ReceivedContract))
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
                BuildCondition = null;
            }
        }

        private bool CheckContext(CommsContract receivedContract)
        {
            // A protocol version newer than the highest this library supports is rejected,
            // whatever the device contract version.
            if (ProtocolVersioning.HighestSupportedVersion.CompareTo(receivedContract.ProtocolVersion) < 0)
            {
                return false;
            }

            var deviceContractVersion = receivedContract.DeviceContractVersion;
            // With nothing advertised, only the Version.None device contract is accepted.
            // Otherwise the device contract version must be one the device advertised: advertising
            // {A, B} accepts B and rejects C.
            if (_advertisedVersions.Count == 0)
            {
                // This versions of this library only supports the "none" device contract version
                return deviceContractVersion.Equals((object)noVersionSupported);
            }

            return _advertisedVersions.Contains(deviceContractVersion);
        }

        public event EventHandler AgreementStatusChanged;

        private void DoStateChanged()
        {
            // Copying the delegate to a local keeps an unsubscription between the null check and
            // the call from invoking null.
            var ev = AgreementStatusChanged;
            if (ev != null)
            {
                ev(this, EventArgs.Empty);
            }
        }

        protected override void UncheckFunction(bool disposing)
        {
            try
            {
                // Handlers and versions are dropped only when disposing. The finally block runs
                // the base cleanup even if this throws.
                if (disposing)
                {
                    AgreementStatusChanged = null;
                    _advertisedVersions.Clear();
                }
            }
            finally
            {
                base.UncheckFunction(disposing);
            }
        }
    }
}
