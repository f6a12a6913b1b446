using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using Timer = System.Timers.Timer;
using Version = PRIRORA.WelveZo.Version;
using ParameterId = PRIRORA.WelveZo.ParameterId;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Tracks the validation state of a device.
	/// </summary>
	internal sealed class DatabaseTable : ActionSerializer, IValidatesState
	{
		/// <summary>
		/// How long to wait, on average, between issuing a BulkStatusRequest and reading the initial bulk status response.
		/// </summary>
		private const int BulkStatusRequestDelay = 1500;

		/// <summary>
		/// Additional delay to help mask initial bulk status requests that might be aborted due to Dante device reboot.
		/// </summary>
		private const int BulkStatusRequestAdditionalDelay = 6000;

		/// <summary>
		/// Whether state is valid.
		/// </summary>
		private bool isValid;

		/// <summary>
		/// Whether device is awaiting a bulk status response.
		/// </summary>
		private volatile bool isAwaitingBulkStatusResponse;

		/// <summary>
		/// Whether initial BulkStatusRequest should be forced.
		/// </summary>
		private Boolean forceBulkStatusRequest;

		/// <summary>
		/// Throttles requests to a tolerable frequency.
		/// </summary>
		private readonly ExpBackoffThrottler requestThrottler = new ExpBackoffThrottler();

		private NodeDesigner bulkStatusRequester;
		private Timer bulkStatusRequestTimer;

		private PageSettings composition;

		private INegotiatesCommsContract contractNegotiator;

		/// <summary>
		/// Event handler for validation state changed.
		/// </summary>
		private EventHandler isValidChanged;

		/// <summary>
		/// Whether abort method was called.
		/// </summary>
		private Boolean isAborted;

		/// <summary>
		/// Create a device state for given device that is initially unvalidated and observes given bulk status message history.
		/// </summary>
		internal DatabaseTable(NodeDesigner bulkStatusRequester, PageSettings composition, INegotiatesCommsContract contractNegotiator)
		{
			PriroraAssert.Assert(bulkStatusRequester != null);
			PriroraAssert.Assert(composition != null);
			PriroraAssert.Assert(contractNegotiator != null);

			this.bulkStatusRequester = bulkStatusRequester;
			this.composition = composition;
			this.contractNegotiator = contractNegotiator;
			// Agreement failure aborts this state permanently; the subscription is removed in
			// FreeVector when finalizing.
			contractNegotiator.AgreementStatusChanged += OnContractAgreementStatusChanged;
		}

		/// <summary>
		/// Whether the device state is valid.
		/// </summary>
		public Boolean IsValid
		{
			get { return isValid; }
			private set
			{
				if (value == isValid)
				{
					return;
				}
				isValid = value;
				OnIsValidChanged();
			}
		}

		/// <summary>
		/// Whether a bulk status response is awaited.
		/// </summary>
		public Boolean ValidationInProgress
		{
			get { return isAwaitingBulkStatusResponse; }
		}

		/// <summary>
		/// Initiates a validation request unless already valid, or forceValidate is set, based on result request will be sent later, or not at all.
		/// </summary>
		/// <returns>Whether a request was sent.</returns>
		public Boolean Validate(Boolean forceValidate = false)
		{
			OpenIcon(TraceEventType.Verbose, $"DeviceState.Validate; Forced = {forceValidate}");
			if (IsAborted)
			{
				OpenIcon(TraceEventType.Verbose, "DeviceState.Validate: status aborted");
				return false;
			}

			if (isAwaitingBulkStatusResponse)
			{
				OpenIcon(TraceEventType.Verbose, "DeviceState.Validate: already awaiting BulkStatusResponse");
				return true;
			}

			// Only traced here; the composition check that prevents sending is repeated when the
			// timer fires.
			if (!composition.IsComposed)
			{
				OpenIcon(TraceEventType.Warning, "DeviceState.Validate: device has not been composed yet, so can not validate.");
			}

			// A forced call still schedules a request when already valid; the force flag is kept
			// until a bulk status reply clears it.
			if (!forceValidate && IsValid)
			{
				OpenIcon(TraceEventType.Verbose, "DeviceState.Validate: state already valid.");
				return false;
			}

			ScheduleBulkStatusRequest(forceValidate);
			return true;
		}

		/// <summary>
		/// Clears validation flag, and cancels an validation attempt in progress (if there was one).
		/// </summary>
		/// <returns>Whether validation state changed.</returns>
		public Boolean Invalidate()
		{
			if (!IsValid) return false;

			OpenIcon(TraceEventType.Verbose, "DeviceState.Invalidate.");
			IsValid = false;

			// Clearing this lets the next Validate schedule a fresh request; the new timer
			// supersedes one already running, which then sends nothing.
			isAwaitingBulkStatusResponse = false;
			return true;
		}

		/// <summary>
		/// Invoked when the IsValid property changed.
		/// </summary>
		public event EventHandler IsValidChanged
		{
			add
			{
				EventHandler lastHandler;
				EventHandler newHandler;
				// Lock-free add: retried until no other thread replaced the delegate between the
				// read and the swap.
				do
				{
					lastHandler = isValidChanged;
					newHandler = (EventHandler) Delegate.Combine(lastHandler, value);
				} while (Interlocked.CompareExchange(ref isValidChanged, newHandler, lastHandler) != lastHandler);
			}
			remove
			{
				EventHandler lastHandler;
				EventHandler newHandler;
				do
				{
					lastHandler = isValidChanged;
					newHandler = (EventHandler) Delegate.Remove(lastHandler, value);
				} while (Interlocked.CompareExchange(ref isValidChanged, newHandler, lastHandler) != lastHandler);
			}
		}

		/// <summary>
		/// Invoke event handler when IsValid has changed.
		/// </summary>
		private void OnIsValidChanged()
		{
			OpenIcon(TraceEventType.Verbose, "DeviceState.OnIsValidChanged: {0}.", IsValid);
			// Copied to a local so a concurrent remove cannot null the field between the check and
			// the call.
			EventHandler handler = isValidChanged;
			if (handler != null) handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Whether an abort event occurred.
		/// </summary>
		public Boolean IsAborted
		{
			get { return isAborted; }
			private set { isAborted = value; }
		}

		private void Abort()
		{
			OpenIcon(TraceEventType.Verbose, "DeviceState.Abort.");
			if (IsAborted)
			{
				OpenIcon(TraceEventType.Verbose, "DeviceState.Abort: status already aborted.");
				return;
			}

			// Clearing the flag first stops the next timer tick from sending; IsAborted then
			// blocks every later Validate and PrintDomain call for good.
			isAwaitingBulkStatusResponse = false;
			IsAborted = true;
			// Invalidate returns early if the state was not valid, so the flag must be cleared
			// above rather than relying on it.
			Invalidate();
		}

		/// <summary>
		/// On receipt of bulk status that includes the expected parameter, device becomes valid.
		/// </summary>
		/// <returns>Updated IsValid state.</returns>
		internal Boolean PrintDomain(IEnumerable<ParameterStateCollection> parameterStates)
		{
			PriroraAssert.Assert(parameterStates != null);

			if (IsAborted)
			{
				OpenIcon(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: status aborted.");
				return false;
			}

			// A reply counts as bulk status only if it holds an entry whose ParameterId equals
			// default(ParameterId); an empty collection never validates.
			if (!(from b in parameterStates select b.ParameterId).Any(id => id == default(ParameterId)))
			{
				OpenIcon(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: no bulk statuses.");
				return false;
			}

			OpenIcon(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: received bulk status.");

			// A reply arriving after the device has gone offline is ignored and leaves the pending
			// flags unchanged.
			if (!TracingContext.IsOnline)
			{
				OpenIcon(TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: device offline; ignoring.");
				return false;
			}

			//  Validation complete.
			forceBulkStatusRequest = false;
			isAwaitingBulkStatusResponse = false;

			//  Don't notify IsValidChanged if already valid.
			if (IsValid) return true;

			IsValid = true;
			TraceInitialBulkStatus();
			return true;
		}

		private void TraceInitialBulkStatus()
		{
			var negotiatedContract = (object) contractNegotiator?.Contract ?? "contract unknown";
			OpenIcon(TraceEventType.Verbose,
				"Obtained initial bulk status of Halcyon ConMon vendor parameters at Dante device \"{0}\" ({1}).", PublishDialog, negotiatedContract);
		}

		private void ScheduleBulkStatusRequest(Boolean forceRequest = false)
		{
			OpenIcon(TraceEventType.Verbose, "DeviceState.ScheduleBulkStatusRequest.");

			//  Schedule a BulkStatusRequest after a delay.
			isAwaitingBulkStatusResponse = true;
			// OR keeps an earlier force request in place when a later unforced reschedule happens.
			forceBulkStatusRequest |= forceRequest;
			// The delay is drawn by NodeDesigner.PublishGroup from the 1500 ms average and the
			// 6000 ms extra; each schedule creates a fresh one-shot timer that disposes itself
			// when it fires.
			var bulkStatusRequestDelayTimer =
				new Timer(NodeDesigner.PublishGroup((Int32) BulkStatusRequestDelay, (Int32) BulkStatusRequestAdditionalDelay));
			bulkStatusRequestDelayTimer.Elapsed += BulkStatusRequestDelayTimer_Elapsed;
			// Only the newest timer drives the request chain; an earlier pending one is discarded.
			Interlocked.Exchange(ref bulkStatusRequestTimer, bulkStatusRequestDelayTimer)?.Dispose();
			bulkStatusRequestDelayTimer.Start();
		}

		private void BulkStatusRequestDelayTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("BulkStatusRequestDelayTimer_Elapsed");
				var timer = (Timer) sender;
				timer.Elapsed -= BulkStatusRequestDelayTimer_Elapsed;
				timer.Stop();
				timer.Dispose();
				if (!ReferenceEquals(timer, bulkStatusRequestTimer)) return;
				// The flag stays set only while another request has been scheduled; any early
				// return here clears it, so a later Validate call can start again instead of
				// seeing a request still awaited.
				isAwaitingBulkStatusResponse = SendBulkStatusRequestIfRequired();
			}
			catch (Exception ex)
			{
				// A failed attempt must not leave the flag set, or Validate would keep returning
				// true without ever sending another request.
				isAwaitingBulkStatusResponse = false;
				OpenIcon(TraceEventType.Error, "BulkStatusRequestDelayTimer_Elapsed failed with {0}", ex);
				if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		private Boolean SendBulkStatusRequestIfRequired()
		{
			var device = TracingContext;
			if (device == null) return false;

			if (!device.IsOnline)
			{
				OpenIcon(TraceEventType.Verbose,
					"DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request.");
				return false;
			}

			var currentComposition = composition;
			if (currentComposition == null) return false;

			if (!currentComposition.IsComposed)
			{
				OpenIcon(TraceEventType.Warning,
					"DeviceState.SendBulkStatusRequestIfRequired: device is not composed.");
				return false;
			}

			if (!forceBulkStatusRequest && IsValid)
			{
				OpenIcon(TraceEventType.Verbose,
					"DeviceState.SendBulkStatusRequestIfRequired: state already validated.");
				return false;
			}

			OpenIcon(TraceEventType.Verbose,
				"DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request.");

			var errorReceiver = bulkStatusRequester;
			if (errorReceiver == null) return false;

			var negotiatedContractManager = contractNegotiator;
			if (negotiatedContractManager == null) return false;

			var contract = negotiatedContractManager.Contract;
			if (contract == null)
			{
				OpenIcon(TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: no comms contract.");
				return false;
			}
			// The throttler limits only the trace output; the request on the following lines is
			// sent whether or not throttling applies.
			if (!requestThrottler.ShouldThrottle())
			{
				if (IsValid)
				{
					OpenIcon(TraceEventType.Verbose,
						"Requesting states of Halcyon ConMon Protocol parameters at Dante device \"{0}\" ({1}).", PublishDialog,
						contract);
				}
				else
				{
					OpenIcon(TraceEventType.Verbose,
						"Requesting initial states of Halcyon ConMon Protocol parameters at Dante device \"{0}\" ({1}).", PublishDialog,
						contract);
				}
			}
			errorReceiver.ShowTreeNode(device.Name, contract);

			//  Requests are repeated until a bulk status response stops isAwaitingBulkStatusResponse.
			ScheduleBulkStatusRequest();
			return true;
		}

		private void OnContractAgreementStatusChanged(object sender, EventArgs e)
		{
			// Only the Failed status matters; moving to Pending or Agreed leaves validation
			// unchanged.
			if (((INegotiatesCommsContract) sender).AgreementStatus == AgreementStatus.Failed)
			{
				//  Cancel validation on contract agreement failure.
				Abort();
			}
		}

		/// <summary>
		/// Implements ActionSerializer, see base class for details.
		/// </summary>
		protected override void FreeVector(Boolean finalizing)
		{
			try
			{
				if (finalizing)
				{
					isValidChanged = null;
					var negotiatedContractManager = contractNegotiator;
					if (negotiatedContractManager != null)
					{
						negotiatedContractManager.AgreementStatusChanged -= OnContractAgreementStatusChanged;
					}
					bulkStatusRequester = null;
					composition = null;
					contractNegotiator = null;
				}
			}
			finally
			{
				base.FreeVector(finalizing);
			}
		}
	}

	/// <summary>
	/// Maintains information about Dante device's ConMon Protocol contract version agreement state.
	/// </summary>
	internal sealed class ActivityTree : ActionSerializer, INegotiatesCommsContract, IProvidesCommsContract
	{
		/// <summary>
		/// Supported device contract versions.
		/// </summary>
		private readonly HashSet<Version> supportedVersions;

		/// <summary>
		/// Comms contract THIS application would use to communicate with device.
		/// </summary>
		private CommsContract provisionalContract;

		/// <summary>
		/// Comms contract THIS application has determined it can communicate with the device via.
		/// </summary>
		private CommsContract receivedContract;

		/// <summary>
		/// Whether contract is agreed with device and/or supported by THIS application.
		/// </summary>
		private AgreementStatus agreementStatus;

		/// <summary>
		/// Version assumed if device does not explicitly state support for any.
		/// </summary>
		private static readonly Version DefaultDeviceContractVersion = Version.None;

		/// <summary>
		/// Used when the device advertises no versions, so the provisional contract is still built
		/// from the default device contract version.
		/// </summary>
		private static readonly CommsContract DefaultContract = CommsContract.BuildWithLowestSupportedProtocolVersion(ActivityTree.DefaultDeviceContractVersion);

		/// <summary>
		/// Event handler for agreement status changed.
		/// </summary>
		private EventHandler agreementStatusChanged;

		public ActivityTree(HashSet<Version> supportedDeviceContractVersions)
		{
			// Copied so later changes to the caller's set do not alter which versions are treated
			// as supported.
			supportedVersions = new HashSet<Version>(supportedDeviceContractVersions);
			JoinNode = CloneGroup;
		}

		/// <summary>
		/// Provisional contract this device would prefer using as with DeviceState.CommsContract (useful for accessing hashcode).
		/// </summary>
		public CommsContract JoinNode
		{
			get { return provisionalContract; }
			private set
			{
				provisionalContract = value;
				OpenIcon(TraceEventType.Verbose, "Changed to provisional contract {0}.", (object) provisionalContract ?? "none");
			}
		}

		/// <summary>
		/// Contract received from device.
		/// </summary>
		public CommsContract ReceivedContract
		{
			get { return receivedContract; }
			private set
			{
				// Equals is called on the incoming value, so a null argument would throw here; a
				// repeated equal contract is not stored again.
				if (value.Equals(receivedContract)) return;
				receivedContract = value;
			}
		}

		/// <summary>
		/// Contract established between device and application.
		/// </summary>
		CommsContract IProvidesCommsContract.Contract
		{
			get
			{
				// Pending exposes the provisional contract, Agreed the one received, and Failed
				// null, which makes DatabaseTable stop sending requests.
				switch (AgreementStatus)
				{
					case AgreementStatus.Pending:
						return JoinNode;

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
		/// Compatible version with highest compatibility.
		/// </summary>
		public CommsContract CloneGroup
		{
			// Takes the lowest advertised version; for example, with versions 2 and 5 advertised
			// the provisional contract is built from 2.
			get { return supportedVersions.Count == 0 ? ActivityTree.DefaultContract : CommsContract.BuildWithLowestSupportedProtocolVersion(supportedVersions.OrderBy(version => version).First()); }
		}

		/// <summary>
		/// Current state of contract agreement.
		/// </summary>
		public AgreementStatus AgreementStatus
		{
			get { return agreementStatus; }
			private set
			{
				if (agreementStatus == value) return;
				agreementStatus = value;
				OnAgreementStatusChanged();
			}
		}

		/// <summary>
		/// Handle a change of contract agreement state.
		/// </summary>
		private void OnAgreementStatusChanged()
		{
			switch (AgreementStatus)
			{
				case AgreementStatus.Agreed:
					OpenIcon(TraceEventType.Verbose, "Agreed Halcyon ConMon Protocol contract with Dante device \"{0}\" ({1}).",
						PublishDialog, ReceivedContract);
					break;

				case AgreementStatus.Failed:
					OpenIcon(TraceEventType.Warning,
						"Failed to agree Halcyon ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}.",
						PublishDialog, (object) ReceivedContract ?? "none",
						(supportedVersions.Count > 0) ? supportedVersions.AsString(false, false, ",") : "(none specified)",
						(object) JoinNode ?? "none");
					break;

				case AgreementStatus.Pending:
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			NotifyAgreementStatusChanged();
		}

		/// <summary>
		/// Versions advertised by device.
		/// </summary>
		public HashSet<Version> SupportedDeviceContractVersions
		{
			// Returns a copy so callers cannot change the set used for agreement checks.
			get { return new HashSet<Version>(supportedVersions); }
		}

		/// <summary>
		/// Cancel agreement if not already failed.
		/// </summary>
		/// <returns>Whether state changed.</returns>
		public Boolean CopyStore()
		{
			// Failed is terminal: nothing in this class moves the status out of it.
			if (AgreementStatus == AgreementStatus.Failed) return false;
			AgreementStatus = AgreementStatus.Failed;
			JoinNode = null;
			return true;
		}

		/// <summary>
		/// If received contract is supported, contract agreement state becomes agreed.
		/// </summary>
		/// <returns>True if agreement was made.</returns>
		public Boolean SortImage(CommsContract contract)
		{
			if (AgreementStatus == AgreementStatus.Failed) return false;

			// Only the first reported contract is checked for support; later reports are just
			// compared against it.
			if ((ReceivedContract == null)) return ReceiveContract(contract);
			// A device that reports a different contract later loses agreement, which in turn
			// aborts validation in DatabaseTable.
			if (!contract.Equals(ReceivedContract))
			{
				OpenIcon(TraceEventType.Error, "Reported different contracts ({0} then {1}); cancelling existing agreement.",
					ReceivedContract, contract);
				CopyStore();
			}

			return AgreementStatus == AgreementStatus.Agreed;
		}

		private Boolean ReceiveContract(CommsContract contract)
		{
			ReceivedContract = contract;

			return AgreeContract();
		}

		/// <summary>
		/// Agree contract based on current state and version.
		/// </summary>
		/// <returns>Whether the contract was agreed.</returns>
		private Boolean AgreeContract()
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
				// In the finally block so the provisional contract is dropped whether agreement
				// succeeds or fails.
				JoinNode = null;
			}
		}

		/// <summary>
		/// Determine whether given contract is suitable for use.
		/// </summary>
		private Boolean IsContractSupported(CommsContract contract)
		{
			var highest = ProtocolVersioning.HighestSupportedVersion;
			// A contract whose protocol version is newer than the highest supported here is
			// rejected before the device version is checked.
			if (highest.CompareTo(contract.ProtocolVersion) < 0)
			{
				//  Contract protocol version is newer than ProtocolVersioning supports.
				return false;
			}

			var contractVersion = contract.DeviceContractVersion;
			//  If device does not advertise any supported versions, can only use the default version (DefaultDeviceContractVersion).
			if (supportedVersions.Count == 0) return contractVersion.Equals(ActivityTree.DefaultDeviceContractVersion);

			//  If device advertises supported versions, provisional version can only be to one of those advertised.
			return supportedVersions.Contains(contractVersion);
		}

		/// <summary>
		/// Invoked after AgreementStatus changes.
		/// </summary>
		public event EventHandler AgreementStatusChanged
		{
			add
			{
				EventHandler lastHandler;
				EventHandler newHandler;
				do
				{
					lastHandler = agreementStatusChanged;
					newHandler = (EventHandler) Delegate.Combine(lastHandler, value);
				} while (Interlocked.CompareExchange(ref agreementStatusChanged, newHandler, lastHandler) != lastHandler);
			}

			remove
			{
				EventHandler lastHandler;
				EventHandler newHandler;
				do
				{
					lastHandler = agreementStatusChanged;
					newHandler = (EventHandler) Delegate.Remove(lastHandler, value);
				} while (Interlocked.CompareExchange(ref agreementStatusChanged, newHandler, lastHandler) != lastHandler);
			}
		}

		private void NotifyAgreementStatusChanged()
		{
			EventHandler handler = agreementStatusChanged;
			if (handler != null) handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Implements ActionSerializer, see base class for details.
		/// </summary>
		protected override void FreeVector(Boolean finalizing)
		{
			try
			{
				if (finalizing)
				{
					agreementStatusChanged = null;
					supportedVersions.Clear();
				}
			}
			finally
			{
				base.FreeVector(finalizing);
			}
		}
	}
}
