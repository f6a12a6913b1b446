/*
 * Negotiates a communications contract with a device through a status of Pending, Agreed or
 * Failed. While the status is Pending, the contract exposed through IProvidesCommsContract is a
 * provisional one. It is built from the greatest supported device contract version, or it is the
 * lowest-protocol default when no versions are set. FindMenu takes the first reported contract,
 * moves to Agreed or Failed by checking its versions, and forces Failed if a later report differs.
 * Each status change raises AgreementStatusChanged, and Agreed and Failed also write a system
 * trace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo.Implementation;
using WelveZo.Utils;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Deals with providing and receiving information about the internals of a ConMon vendor implementation.
	/// </summary>
	/// <remarks>
	/// At the moment that only comes down to handling contracts.
	/// </remarks>
	internal sealed class GroupResolver
		: DisposableObject, PRIRORA.WelveZo.Device.INegotiatesCommsContract, PRIRORA.WelveZo.Device.IProvidesCommsContract
	{
		private PRIRORA.WelveZo.Implementation.CommsContract receivedContract;
		private PRIRORA.WelveZo.Device.AgreementStatus agreementStatus;
		/// <summary>
		/// IsContractSupported accepts only this device contract version when no supported versions
		/// are set.
		/// </summary>
		private static readonly PRIRORA.WelveZo.Version noDeviceContractVersion = PRIRORA.WelveZo.Version.None;
		/// <summary>
		/// Built once and shared; the constructor starts with it, and CloneDevice returns it while
		/// the supported set is empty.
		/// </summary>
		private static readonly PRIRORA.WelveZo.Implementation.CommsContract defaultContract = PRIRORA.WelveZo.Implementation.CommsContract.BuildWithLowestSupportedProtocolVersion(noDeviceContractVersion);
		private PRIRORA.WelveZo.Implementation.CommsContract provisionalContract;

		/// <summary>
		/// The setter replaces this set and the getter copies it, so callers never hold the live
		/// set.
		/// </summary>
		private System.Collections.Generic.HashSet<PRIRORA.WelveZo.Version> supportedDeviceContractVersions = new System.Collections.Generic.HashSet<PRIRORA.WelveZo.Version>();
		private System.EventHandler agreementStatusChanged;

		public GroupResolver()
		{
			provisionalContract = defaultContract;
		}

		/// <summary>
		/// Gets or sets the provisional communications contract to use.
		/// </summary>
		public PRIRORA.WelveZo.Implementation.CommsContract ExitIcon
		{
			get { return provisionalContract; }
			private set
			{
				// There is no equality check, so every assignment logs, including the null written
				// after each decision.
				provisionalContract = value;

				ListMemory(TraceEventType.Information,
					"Changed to provisional contract {0}.",
					provisionalContract ?? (object) "none");
			}
		}

		/// <summary>
		/// Gets the received communications contract.
		/// </summary>
		public PRIRORA.WelveZo.Implementation.CommsContract ReceivedContract
		{
			get { return receivedContract; }
			private set
			{
				// Equality comes from the new value's Equals, so a null value throws here, and an
				// equal contract keeps the existing instance.
				if (value.Equals(receivedContract))
					return; // no change

				receivedContract = value;
			}
		}

		#region IProvidesCommsContract Members

		PRIRORA.WelveZo.Implementation.CommsContract PRIRORA.WelveZo.Device.IProvidesCommsContract.Contract
		{
			get
			{
				// Failed exposes a null contract, so consumers of Contract must handle null.
				switch (AgreementStatus)
				{
					case PRIRORA.WelveZo.Device.AgreementStatus.Pending:
						return ExitIcon;
					case PRIRORA.WelveZo.Device.AgreementStatus.Agreed:
						return ReceivedContract;
					case PRIRORA.WelveZo.Device.AgreementStatus.Failed:
						return null;
					default:
						throw new NotSupportedException();
				}
			}
		}

		#endregion

		#region INegotiatesCommsContract Members

		/// <summary>
		/// Gets the <see cref="PRIRORA.WelveZo.Implementation.CommsContract"/> to use.
		/// </summary>
		public PRIRORA.WelveZo.Implementation.CommsContract CloneDevice
		{
			get
			{
				// With no versions set, the lowest-protocol default is used. Otherwise the
				// greatest version under its default ordering is paired with the highest protocol
				// version.
				if (supportedDeviceContractVersions.Count == 0)
				{
					return defaultContract;
				}

				// Assume that the highest supported by us is the best.
				PRIRORA.WelveZo.Version version = supportedDeviceContractVersions.OrderByDescending(supportedVersion => supportedVersion).First();

				// Build a highest supported version contract with the given device contract version.
				return PRIRORA.WelveZo.Implementation.CommsContract.BuildWithHighestSupportedProtocolVersion(version);
			}
		}


		/// <summary>
		/// Gets the agreement status for this contract provider.
		/// </summary>
		public PRIRORA.WelveZo.Device.AgreementStatus AgreementStatus
		{
			get { return agreementStatus; }
			private set
			{
				// Repeated assignment of the same status neither traces nor raises the event, so
				// handlers see only transitions.
				if (agreementStatus == value)
					return; // no change

				agreementStatus = value;
				ReportAgreementStatus();
			}
		}

		private void ReportAgreementStatus()
		{
			var status = AgreementStatus;
			switch (status)
			{
				case PRIRORA.WelveZo.Device.AgreementStatus.Agreed:
					PRIRORA.Severity.SeverityTraces.SystemEventTrace
						.TraceEvent(TraceEventType.Information, 0, "Agreed Corvane ConMon Protocol contract with " +
							"Dante device \"{0}\" ({1}).",
							AttachConfig, ReceivedContract);
					this.RaiseAgreementStatusChanged();
					break;
				case PRIRORA.WelveZo.Device.AgreementStatus.Failed:
					// Null contracts are printed as "none" in the failure trace.
					PRIRORA.Severity.SeverityTraces.SystemEventTrace
						.TraceEvent(TraceEventType.Warning, 0, "Failed to agree Corvane ConMon Protocol contract with " +
							"Dante device \"{0}\"; received {1}, support up to {2}, provisional contract was {3}.",
							AttachConfig, ReceivedContract ?? (object) "none", CloneDevice, ExitIcon ?? (object) "none");
					this.RaiseAgreementStatusChanged();
					break;
				case PRIRORA.WelveZo.Device.AgreementStatus.Pending:
					this.RaiseAgreementStatusChanged();
					break;
				default:
					// The field is already updated when this throws for an unnamed status.
					throw new ArgumentOutOfRangeException();
			}
		}

		public System.Collections.Generic.HashSet<PRIRORA.WelveZo.Version> SupportedDeviceContractVersions
		{
			get { return new HashSet<PRIRORA.WelveZo.Version>(supportedDeviceContractVersions); }
			set
			{
				// Versions may only change before agreement or failure; otherwise this throws
				// InvalidOperationException.
				if (AgreementStatus != PRIRORA.WelveZo.Device.AgreementStatus.Pending)
					throw new InvalidOperationException();
				supportedDeviceContractVersions = new HashSet<PRIRORA.WelveZo.Version>(value);
				// Recomputes the provisional contract so that the exposed contract follows the new
				// set.
				UpdateProvisionalContract();
			}
		}

		private void UpdateProvisionalContract()
		{
			if (AgreementStatus == PRIRORA.WelveZo.Device.AgreementStatus.Pending)
				ExitIcon = CloneDevice;
		}

		/// <summary>
		/// Returns true only when this call causes the move to Failed. The event is raised before
		/// the provisional contract is cleared, so handlers still see it.
		/// </summary>
		public bool ResolveDirectory()
		{
			if (AgreementStatus == PRIRORA.WelveZo.Device.AgreementStatus.Failed)
				// already failed
				return false;

			AgreementStatus = PRIRORA.WelveZo.Device.AgreementStatus.Failed;
			ExitIcon = null;
			return true;
		}

		/// <summary>
		/// Returns true only when the status ends as Agreed. Once the status is Failed, no report
		/// can change it.
		/// </summary>
		public bool FindMenu(PRIRORA.WelveZo.Implementation.CommsContract contract)
		{
			if (AgreementStatus == PRIRORA.WelveZo.Device.AgreementStatus.Failed)
			{
				return false;
			}
			if (ReceivedContract == null)
			{
				// The first report decides the outcome directly from IsContractSupported.
				return ReceiveContract(contract);
			}
			// Repeating the same contract changes nothing, and the result stays Agreed; a
			// different one fails the agreement for good.
			if (!contract.Equals(ReceivedContract))
			{
				// The device is reporting a change in its agreed contract.
				// We don't allow this, the device must start over with no existing contract.
				// So fail initialisation and report back the failure.
				ListMemory(TraceEventType.Error,
					"Reported different contracts ({0} then {1}); cancelling existing agreement.",
					ReceivedContract,
					contract);
				ResolveDirectory();
			}

			return AgreementStatus == PRIRORA.WelveZo.Device.AgreementStatus.Agreed;
		}

		private bool ReceiveContract(PRIRORA.WelveZo.Implementation.CommsContract contract)
		{
			// The setter calls Equals on the contract, so it must not be null.
			ReceivedContract = contract;
			return this.AgreeReceivedContract();
		}

		private bool AgreeReceivedContract()
		{
			try
			{
				// The status is assigned inside try, so the finally clears the provisional
				// contract even when a status-change handler throws.
				if (IsContractSupported(ReceivedContract))
				{
					AgreementStatus = PRIRORA.WelveZo.Device.AgreementStatus.Agreed;
					return true;
				}
				{
					AgreementStatus = PRIRORA.WelveZo.Device.AgreementStatus.Failed;
					return false;
				}
			}
			finally
			{
				// After a decision, the interface getter reads ReceivedContract or returns null,
				// so the provisional contract is dropped.
				ExitIcon = null;
			}
		}

		private bool IsContractSupported(PRIRORA.WelveZo.Implementation.CommsContract contract)
		{
			// Check that the protocol version they're using is one we support (not newer than our highest).
			PRIRORA.WelveZo.Version highestSupportedVersion = PRIRORA.WelveZo.Implementation.ProtocolVersioning.HighestSupportedVersion;
			// A protocol version newer than HighestSupportedVersion is rejected; an equal or older
			// one passes.
			if (highestSupportedVersion.CompareTo(contract.ProtocolVersion) < 0)
				{
					return false;
				}

			// Check that if the device contract version is specified (not 0.0), that we also support that version too
			PRIRORA.WelveZo.Version deviceContractVersion = contract.DeviceContractVersion;
			// With an empty set, only the None version is accepted; with {1.0}, only 1.0 is
			// accepted, and None is then rejected.
			if (supportedDeviceContractVersions.Count == 0)
				return deviceContractVersion.Equals(noDeviceContractVersion);
			return supportedDeviceContractVersions.Contains(deviceContractVersion);
		}

		public event System.EventHandler AgreementStatusChanged
		{
			add
			{
				// Lock-free add that retries CompareExchange until no other thread has replaced
				// the delegate between the read and the swap.
				System.EventHandler oldEvent, currentEvent = agreementStatusChanged;

				do
				{
					oldEvent = currentEvent;
					System.EventHandler newEvent = (System.EventHandler) Delegate.Combine(
						oldEvent, value);
					currentEvent =
						System.Threading.Interlocked.CompareExchange(ref agreementStatusChanged, newEvent, oldEvent);
				}
				while (currentEvent != oldEvent);
			}
			remove
			{
				System.EventHandler oldEvent, currentEvent = agreementStatusChanged;

				do
				{
					oldEvent = currentEvent;
					System.EventHandler newEvent = (System.EventHandler) Delegate.Remove(
						oldEvent, value);
					currentEvent =
						System.Threading.Interlocked.CompareExchange(ref agreementStatusChanged, newEvent, oldEvent);
				}
				while (currentEvent != oldEvent);
			}
		}

		private void RaiseAgreementStatusChanged()
		{
			// Reading into a local keeps a concurrent removal between the null check and the call
			// from invoking null.
			System.EventHandler handler = agreementStatusChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		#endregion

		#region DisposableObject Overrides

		protected override void ProcessSolution(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Drops subscribers and clears the versions; the base disposal runs in finally
					// even if this throws.
					agreementStatusChanged = null;
					supportedDeviceContractVersions.Clear();
				}
			}
			finally
			{
				base.ProcessSolution(disposing);
			}
		}

		#endregion
	}
}
