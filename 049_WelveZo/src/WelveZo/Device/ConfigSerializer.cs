/*
 * Negotiates the comms contract with one Dante device and tracks whether it is agreed. The
 * constructor proposes a contract built from the smallest supported device contract version. The
 * device's report then arrives through UpdateDetails: the first report is checked against the
 * highest supported protocol version and the supported device versions, and sets the status to
 * Agreed or Failed. A later report that differs cancels the agreement. The Contract property gives
 * the proposed contract, the received one or null, depending on the status. Each status change is
 * traced and raises AgreementStatusChanged.
 */
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.Severity;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Negotiates comms contract with a Dante&reg; device.
	/// </summary>
	internal sealed class ConfigSerializer : DisposableBasis, INegotiatesCommsContract, IProvidesCommsContract
	{
		public ConfigSerializer(HashSet<Version> supportedDeviceContractVersions)
		{
			// The caller's set is copied, so later changes the caller makes to it cannot change
			// what this negotiator accepts.
			_supportedDeviceContractVersions = new HashSet<Version>(supportedDeviceContractVersions);
			ProposedContract = MostSupportedContract;
		}

		private static readonly Version _defaultImplicitDeviceVersion = Version.None;
		/// <summary>
		/// Used when no supported versions are given; it pairs the lowest supported protocol
		/// version with Version.None.
		/// </summary>
		private static readonly CommsContract _provisionalContractWhenNoneSpecified = CommsContract.BuildWithLowestSupportedProtocolVersion(_defaultImplicitDeviceVersion);

		/// <summary>
		/// Contract that we propose to this device, if any.
		/// </summary>
		public CommsContract ProposedContract
		{
			get { return _proposedContract; }
			private set
			{
				_proposedContract = value;
				Trace(TraceEventType.Verbose, "Changed to provisional contract {0}.", _proposedContract == null ? "none" : (object)_proposedContract);
			}
		}

		/// <summary>
		/// Contract reported by the Dante&reg; device, if any.
		/// </summary>
		public CommsContract ReceivedContract
		{
			get { return _receivedContract; }
			private set
			{
				// The same contract reported again keeps the stored instance unchanged.
				if (value.Equals(_receivedContract))
					return;

				_receivedContract = value;
			}
		}

		CommsContract IProvidesCommsContract.Contract
		{
			get
			{
				// Pending gives what we propose and Agreed gives what the device reported. Failed
				// gives null, so callers such as the bulk status sender stop. Any other enum value
				// throws.
				switch (AgreementStatus)
				{
					case AgreementStatus.Pending:
						return ProposedContract;
					case AgreementStatus.Agreed:
						return ReceivedContract;
					case AgreementStatus.Failed:
						return null;
					default:
						throw new NotSupportedException();
				}
			}
		}

		/// <summary>
		/// The contract we'd tentatively propose to an unknown device.
		/// </summary>
		public CommsContract MostSupportedContract
		{
			get
			{
				// With an empty set the fallback contract is used. Otherwise the versions are
				// sorted ascending and the first is taken: for versions {2, 5} the proposal is
				// built from 2.
				if (_supportedDeviceContractVersions.Count == 0)
					return _provisionalContractWhenNoneSpecified;
				var deviceContractVersion = _supportedDeviceContractVersions.OrderBy(x => x).First();
				return CommsContract.BuildWithLowestSupportedProtocolVersion(deviceContractVersion);
			}
		}

		/// <summary>
		/// Status of agreement with device regarding the comms contract.
		/// </summary>
		public AgreementStatus AgreementStatus
		{
			get { return _agreementStatus; }
			private set
			{
				// Assigning the current status again neither traces nor raises the event.
				if (_agreementStatus == value)
					return;

				_agreementStatus = value;
				OnOnAgreementStatusChanged();
			}
		}

		private void OnOnAgreementStatusChanged()
		{
			switch (AgreementStatus)
			{
				case AgreementStatus.Agreed:
					((TraceSource)SeverityTraces.SystemEventTrace).TraceEvent(TraceEventType.Verbose, 0, "Agreed PRIRORA ConMon Protocol contract with Dante device \"{0}\" ({1}).", DeviceName, ReceivedContract);
					// Agreed and Failed each log their own message and then jump to the Pending
					// case, so every change raises AgreementStatusChanged exactly once.
					goto case AgreementStatus.Pending;
				case AgreementStatus.Failed:
					((TraceSource)SeverityTraces.SystemEventTrace).TraceEvent(TraceEventType.Warning, 0, "Failed to agree PRIRORA ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}.",
						DeviceName, (object)ReceivedContract ?? "none", _supportedDeviceContractVersions.Count > 0 ? _supportedDeviceContractVersions.AsString(false, false, ",") : "(none specified)", (object)ProposedContract ?? "none");
					goto case AgreementStatus.Pending;
				case AgreementStatus.Pending:
					OnAgreementStatusChanged();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Contract versions supported by the vendor connection of this device (not including
		/// default contract version).
		/// </summary>
		public HashSet<Version> SupportedDeviceContractVersions
		{
			// A copy is returned, so callers cannot change the set this negotiator checks against.
			get { return new HashSet<Version>(_supportedDeviceContractVersions); }
		}

		/// <summary>
		/// Cancels the comms contract agreement with this device.
		/// </summary>
		public bool ResetAgreement()
		{
			// Nothing in this class moves the status away from Failed, so a second reset has no
			// effect and reports false.
			if (AgreementStatus == AgreementStatus.Failed)
				return false;
			AgreementStatus = AgreementStatus.Failed;
			ProposedContract = null;
			return true;
		}

		public bool UpdateDetails(CommsContract newContract)
		{
			// Once Failed, no report can revive the agreement.
			if (AgreementStatus == AgreementStatus.Failed)
				return false;
			// The first report is stored and decides Agreed or Failed. Later reports are only
			// compared with it.
			if ((object)ReceivedContract == null)
				return ResetNegotiatedContract(newContract);
			if (!newContract.Equals(ReceivedContract))
			{
				Trace(TraceEventType.Warning, "Reported different contracts ({0} then {1}); cancelling existing agreement.", ReceivedContract, newContract);
				ResetAgreement(); // negotiations with device are broken!
			}
			// If the status was still Agreed, an identical repeat report returns true. A differing
			// report has just set Failed, so it returns false.
			return AgreementStatus == AgreementStatus.Agreed;
		}

		private bool ResetNegotiatedContract(CommsContract receivedContract)
		{
			ReceivedContract = receivedContract;
			return ValidateNegotiatedContract();
		}

		private bool ValidateNegotiatedContract()
		{
			try
			{
				if (IsSupportedContract(ReceivedContract))
				{
					AgreementStatus = AgreementStatus.Agreed;
					return true;
				}
				AgreementStatus = AgreementStatus.Failed;
				return false;
			}
			finally
			{
				// The proposal is dropped whether or not the contract is accepted. From here on
				// the status is never Pending, so Contract no longer reads it.
				ProposedContract = null;
			}
		}

		private bool IsSupportedContract(CommsContract contract)
		{
			var currentProtocolVersion = ProtocolVersioning.HighestSupportedVersion;
			// A device asking for a protocol version above the highest this side supports is
			// rejected. Equal or lower versions pass.
			if (currentProtocolVersion.CompareTo(contract.ProtocolVersion) < 0)
				return false;
			var deviceContractVersion = contract.DeviceContractVersion;
			// With a non-empty set, the device version must be in it. With an empty set, only
			// Version.None is accepted.
			if (_supportedDeviceContractVersions.Count > 0)
				return _supportedDeviceContractVersions.Contains(deviceContractVersion);
			return Equals(deviceContractVersion, _defaultImplicitDeviceVersion);
		}

		public event EventHandler AgreementStatusChanged
		{
			add
			{
				// Lock-free subscribe: the combined delegate is only stored if no other thread
				// changed the field since it was read; otherwise the loop retries with the newer
				// value.
				var oldHandler = _agreementStatusChanged;
				EventHandler newHandler;
				do
				{
					newHandler = oldHandler;
					var desiredHandler = (EventHandler)Delegate.Combine(newHandler, value);
					oldHandler = Interlocked.CompareExchange(ref _agreementStatusChanged, desiredHandler, newHandler);
				} while (oldHandler != newHandler);
			}
			remove
			{
				var oldHandler = _agreementStatusChanged;
				EventHandler newHandler;
				do
				{
					newHandler = oldHandler;
					var desiredHandler = (EventHandler)Delegate.Remove(newHandler, value);
					oldHandler = Interlocked.CompareExchange(ref _agreementStatusChanged, desiredHandler, newHandler);
				} while (oldHandler != newHandler);
			}
		}

		private void OnAgreementStatusChanged()
		{
			// The handler is copied first, so a concurrent unsubscribe cannot null the field
			// between the check and the call.
			var handler = _agreementStatusChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					_agreementStatusChanged = null;
					// Clearing the set means any later IsSupportedContract call only accepts
					// Version.None.
					_supportedDeviceContractVersions.Clear();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private readonly HashSet<Version> _supportedDeviceContractVersions;
		private CommsContract _proposedContract;
		private CommsContract _receivedContract;
		private AgreementStatus _agreementStatus;
		private EventHandler _agreementStatusChanged;
	}
}
