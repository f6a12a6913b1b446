/*
 * Keeps one device's vendor-parameter state in step with the device over a ConMon client.
 * OptionsConverterMethodTree negotiates a comms contract: it offers a provisional contract built
 * from the lowest supported device contract version, then agrees or fails once the device reports
 * its contract, raising AgreementStatusChanged on each change. ComponentStreamMethodTree listens
 * for that event and drives validation: Validate starts a randomly delayed timer whose firing asks
 * ResourceContextMethodTree to send a bulk status request and re-arms the timer, until FreeNode
 * sees a bulk status reply and marks the state valid. A failed agreement aborts validation, and
 * nothing in this class clears the aborted state afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using SolteRen;
using SolteRen.ConMon;
using JetBrains.Annotations;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using static PRIRORA.UtilsLib.ThreadManager;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using Timer = System.Timers.Timer;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Sends bulk status and parameter-set control messages through the ConMon client; every
	/// request gets the same completion callback, which only logs failures.
	/// </summary>
	internal sealed class ResourceContextMethodTree
	{
		private readonly Client conMonClient;

		[PublicAPI]
		public ResourceContextMethodTree( Client conMonClient )
		{
			PriroraAssert.Assert( conMonClient != null, "conMonClient != null" );

			this.conMonClient = conMonClient;
		}

		#region bulk status

		[PublicAPI]
		private static readonly Random random = new Random();

		[PublicAPI]
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "DevicesController" );

		/// <summary>
		/// Returns a random delay in whole milliseconds as a double, from minDelayMilliseconds up
		/// to maxDelayMilliseconds minus one, because Random.Next excludes its upper bound; with
		/// 1500 and 6000 the result lies in 1500..5999. The lock is needed because Random is not
		/// thread-safe and this one instance is shared across all callers.
		/// </summary>
		[PublicAPI]
		public static double CheckDatabase( int minDelayMilliseconds, int maxDelayMilliseconds )
		{
			PriroraAssert.Assert( minDelayMilliseconds >= 1, "minDelayMilliseconds >= 1" );
			PriroraAssert.Assert( minDelayMilliseconds < maxDelayMilliseconds, "minDelayMilliseconds < maxDelayMilliseconds" );

			int returnValue;
			lock (random)
				returnValue = random.Next( minDelayMilliseconds, maxDelayMilliseconds );
			PriroraAssert.Assert( returnValue >= 1, "returnValue >= 1" );
			return returnValue;
		}

		/// <summary>
		/// ParameterId.None marks the request as a bulk status request;
		/// ComponentStreamMethodTree.FreeNode recognises the reply by a state collection carrying
		/// the same ParameterId.None.
		/// </summary>
		[NotNull]
		private static Arguments BuildBulkStatusArguments( CommsContract commsContract )
		{
			PriroraAssert.Assert( commsContract != null );

			return new Arguments( Result.PageAttribute, ParameterId.None ) { CommsContract = commsContract };
		}

		/// <summary>
		/// Composes the bulk status request for the given contract and sends it; the request must
		/// fit in exactly one message, otherwise InvalidOperationException is thrown and nothing is
		/// sent.
		/// </summary>
		[PublicAPI]
		public void AllocateBookmark( [NotNull] string deviceName, [NotNull] CommsContract commsContract )
		{
			PriroraAssert.Assert( deviceName != null, "deviceName != null" );
			PriroraAssert.Assert( commsContract != null, "commsContract != null" );

			var arguments = BuildBulkStatusArguments( commsContract );
			// ReSharper disable once AssignNullToNotNullAttribute
			var messages = ComposeMessages<RequestParameterOperation>( arguments, "RequestBulkStatus", deviceName ).ToArray();

			if( messages.Length != 1 )
				throw new InvalidOperationException( "Bulk status must be defined in one message." );

			conMonClient.RequestSendControlMessage( CreateRequest( messages[0] ), false );
		}

		/// <summary>
		/// Unlike the bulk status request, the set-parameter operation may be split over several
		/// messages, and each one is sent as its own request.
		/// </summary>
		[PublicAPI]
		public void DisconnectBitmap( [NotNull] string deviceName, [NotNull] Arguments arguments )
		{
			PriroraAssert.Assert( deviceName != null, "deviceName != null" );
			PriroraAssert.Assert( arguments != null, "arguments != null" );

			// ReSharper disable once AssignNullToNotNullAttribute
			foreach( var message in ComposeMessages<SetParameterOperation>( arguments, "SetParameterStates", deviceName ) )
				conMonClient.RequestSendControlMessage( CreateRequest( message ), false );
		}

		/// <summary>
		/// Delegates to the shared MessageComposer; the true argument and the device name are
		/// passed through unchanged.
		/// </summary>
		private IEnumerable<TxMessage> ComposeMessages<TOperation>( [NotNull] Arguments arguments, [NotNull] string operationName, [NotNull] string deviceName )
			where TOperation : Operation
		{
			PriroraAssert.Assert( arguments != null );

			var messages = MessageComposer.Instance.ComposeMessages<TOperation>( arguments, operationName, true, deviceName );
			PriroraAssert.Assert( messages != null );

			return messages;
		}

		[NotNull]
		private TxMessageRequest CreateRequest( [NotNull] TxMessage message )
		{
			var returnValue = new TxMessageRequest( message ) { Callback = OnRequestCompleted };
			return returnValue;
		}

		/// <summary>
		/// Successful requests are ignored; a failure is traced with the request and its error
		/// string and not retried here.
		/// </summary>
		private static void OnRequestCompleted( [NotNull] TxMessageRequest request )
		{
			if( !request.WasSuccessful )
				traceSource.TraceEvent( TraceEventType.Error, 0, "TxMessageRequest {0} failed with {1}", request, request.ErrorString );
		}

		#endregion // bulk status
	}

	/// <summary>
	/// Tracks whether the device's parameter state is valid. Validate schedules delayed bulk status
	/// requests, FreeNode accepts the reply, Invalidate forces a new round, and a failed contract
	/// agreement aborts the cycle.
	/// </summary>
	internal sealed class ComponentStreamMethodTree : MethodOptionsMethodTree, IValidatesState
	{
		#region common

		public bool IsValid
		{
			get { return isValid; }
			// IsValidChanged is raised only on a real change, so setting the same value twice
			// raises nothing.
			private set
			{
				if( isValid == value )
					return;

				isValid = value;
				OnIsValidChanged();
			}
		}

		/// <summary>
		/// True from the moment a request is scheduled until a reply arrives, the send step gives
		/// up, or Invalidate or Abort clears it.
		/// </summary>
		public bool ValidationInProgress => bulkStatusRequestPending;

		#endregion // common

		#region validated

		#region constants

		/// <summary>
		/// The delay between bulk status requests is drawn at random from this range on every
		/// scheduling.
		/// </summary>
		private const int MinBulkStatusDelayMilliseconds = 1500;
		private const int MaxBulkStatusDelayMilliseconds = 6000;

		#endregion // constants

		#region variables

		[PublicAPI]
		private readonly ExpBackoffThrottler traceThrottler = new ExpBackoffThrottler();

		private bool                          isValid;
		[NotNull] private ResourceContextMethodTree       bulkStatusRequester;
		[NotNull] private GroupResolverMethodTree deviceComposition;
		[NotNull] private INegotiatesCommsContract      contractNegotiator;
		/// <summary>
		/// Volatile because timer callbacks write it on thread-pool threads while Validate and
		/// FreeNode read it elsewhere.
		/// </summary>
		private volatile bool bulkStatusRequestPending;
		/// <summary>
		/// Set by a forced Validate so that the send step requests a bulk status even while the
		/// state is already valid; FreeNode clears it.
		/// </summary>
		private bool forceBulkStatusRequest;
		/// <summary>
		/// Holds the newest timer only; an Elapsed event from any other timer is ignored.
		/// </summary>
		private Timer bulkStatusRequestTimer;

		#endregion // variables

		#region construction

		/// <summary>
		/// Subscribes to the negotiator at once, so a failed agreement aborts this object even
		/// before Validate is first called.
		/// </summary>
		internal ComponentStreamMethodTree( [NotNull] ResourceContextMethodTree bulkStatusRequester, [NotNull] GroupResolverMethodTree deviceComposition, [NotNull] INegotiatesCommsContract contractNegotiator )
		{
			PriroraAssert.Assert( bulkStatusRequester != null );
			PriroraAssert.Assert( deviceComposition != null );
			PriroraAssert.Assert( contractNegotiator != null );

			this.bulkStatusRequester = bulkStatusRequester;
			this.deviceComposition = deviceComposition;
			this.contractNegotiator = contractNegotiator;

			contractNegotiator.AgreementStatusChanged += OnAgreementStatusChanged;
		}

		#endregion // construction

		#region validation

		/// <summary>
		/// Returns true when a bulk status request is now scheduled or already pending, and false
		/// when aborted or when the state is already valid and the call is not forced.
		/// </summary>
		public bool Validate( bool forceValidate = false )
		{
			ShowEmulator( TraceEventType.Verbose,
				$"DeviceState.Validate; Forced = {forceValidate}" );

			if( IsAborted )
			{
				ShowEmulator( TraceEventType.Verbose, "DeviceState.Validate: status aborted" );
				return false;
			}

			if( bulkStatusRequestPending )
			{
				ShowEmulator( TraceEventType.Verbose, "DeviceState.Validate: already awaiting BulkStatusResponse" );
				return true;
			}

			// This only warns and still schedules; the send step later checks composition again
			// and stops the chain while the device is not composed.
			if( !deviceComposition.IsComposed )
				ShowEmulator( TraceEventType.Warning, "DeviceState.Validate: device has not been composed yet, so can not validate." );

			if( !forceValidate && IsValid )
			{
				ShowEmulator( TraceEventType.Verbose, "DeviceState.Validate: state already valid." );
				return false;
			}

			ScheduleBulkStatusRequest( forceValidate );
			return true;
		}

		/// <summary>
		/// Returns false when the state is already invalid, so repeated calls do nothing and raise
		/// no event.
		/// </summary>
		public bool Invalidate()
		{
			if( !IsValid )
				return false;

			ShowEmulator( TraceEventType.Verbose, "DeviceState.Invalidate." );

			IsValid = false;
			// Clearing the pending flag lets the next Validate schedule a fresh request; the new
			// timer supersedes one already started, which then sends nothing.
			bulkStatusRequestPending = false;

			return true;
		}

		public event EventHandler IsValidChanged;

		private void OnIsValidChanged()
		{
			ShowEmulator( TraceEventType.Verbose, "DeviceState.OnIsValidChanged: {0}.", IsValid );
			IsValidChanged?.Invoke( this, EventArgs.Empty );
		}

		#endregion // validation

		#region aborting

		private bool isAborted;

		public bool IsAborted
		{
			get { return isAborted; }
			private set { isAborted = value; }
		}

		/// <summary>
		/// Clears the pending flag before invalidating, so Validate cannot report an old request as
		/// still in progress; once aborted, Validate and FreeNode refuse all further work.
		/// </summary>
		private void Abort()
		{
			ShowEmulator( TraceEventType.Verbose, "DeviceState.Abort." );
			if( IsAborted )
			{
				ShowEmulator( TraceEventType.Verbose, "DeviceState.Abort: status already aborted." );
				return;
			}

			bulkStatusRequestPending = false;
			IsAborted = true;
			Invalidate();
		}

		#endregion // aborting

		#region events

		/// <summary>
		/// Called with the parameter states received from the device. Returns true only when a bulk
		/// status reply (a collection whose ParameterId is None) arrives while not aborted and
		/// online; such a reply ends the pending request and the forced mode.
		/// </summary>
		internal bool FreeNode( [NotNull] IEnumerable<ParameterStateCollection> parameterStates )
		{
			PriroraAssert.Assert( parameterStates != null );
			if( IsAborted )
			{
				ShowEmulator( TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: status aborted." );
				return false;
			}

			if( !( from states in parameterStates
				   select states.ParameterId ).Any( id => id == ParameterId.None ) )
			{
				ShowEmulator( TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: no bulk statuses." );
				return false;
			}

			ShowEmulator( TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: received bulk status." );

			if( !TracingContext.IsOnline )
			{
				ShowEmulator( TraceEventType.Verbose, "DeviceState.CheckForBulkStatus: device offline; ignoring." );
				return false;
			}

			// Both flags are cleared together, so the timer chain stops at its next firing unless
			// Validate forces it again.
			forceBulkStatusRequest =
			bulkStatusRequestPending = false;

			// IsValidChanged and the initial-status trace happen only on the first reply after the
			// state became invalid; later replies just return true.
			if( IsValid ) return true;

			IsValid =
			true;

			TraceInitialBulkStatus();

			return true;
		}

		private void TraceInitialBulkStatus()
		{
			var contractValue = (object)contractNegotiator?.Contract ?? "contract unknown";
			ShowEmulator( TraceEventType.Verbose,
				"Obtained initial bulk status of PRIRORA ConMon vendor parameters at Dante device \"{0}\" ({1})."
					, GenerateControl
					, contractValue );
		}

		#endregion // events

		#region synchronizing

		/// <summary>
		/// Each call replaces any earlier timer, so at most one request chain is active. The force
		/// flag is OR-ed in so that an unforced reschedule never cancels an earlier forced request.
		/// </summary>
		private void ScheduleBulkStatusRequest( bool force = false )
		{
			ShowEmulator( TraceEventType.Verbose, "DeviceState.ScheduleBulkStatusRequest." );

			bulkStatusRequestPending = true;
			forceBulkStatusRequest |= force;

			var t = new Timer( ResourceContextMethodTree.CheckDatabase( MinBulkStatusDelayMilliseconds, MaxBulkStatusDelayMilliseconds ) );
			t.Elapsed += BulkStatusRequestDelayTimer_Elapsed;
			// Only the newest timer drives the request chain; an earlier pending one is discarded.
			System.Threading.Interlocked.Exchange( ref bulkStatusRequestTimer, t )?.Dispose();
			t.Start();
		}

		/// <summary>
		/// Each timer fires at most once: it is unhooked, stopped and disposed here before anything
		/// else is done.
		/// </summary>
		private void BulkStatusRequestDelayTimer_Elapsed( [NotNull] object sender, ElapsedEventArgs _ )
		{
			try
			{
				AddAndSetDebugName( "BulkStatusRequestDelayTimer_Elapsed" );

				var t = (Timer)sender;
				t.Elapsed -= BulkStatusRequestDelayTimer_Elapsed;
				t.Stop();
				t.Dispose();
				if( !ReferenceEquals( t, bulkStatusRequestTimer ) )
					return;

				// The send step reschedules itself when it sends, so this stays true while
				// requests keep going out and turns false once the device is offline, uncomposed,
				// lacks a contract, or the state is valid.
				bulkStatusRequestPending = SendBulkStatusRequestIfRequired();
			}
			catch( Exception e )
			{
				// A failed send ends the chain; Validate can then start a new one.
				bulkStatusRequestPending = false;
				ShowEmulator( TraceEventType.Error, "BulkStatusRequestDelayTimer_Elapsed failed with {0}", e );
				if( ProcessUtil.UnhandledExceptionsTerminateProcess )
					throw;
			}
			finally
			{
				ClearDebugName();
			}
		}

		/// <summary>
		/// Returns true only when a request was sent and the next timer armed. Each guard returns
		/// false without rescheduling, which ends the chain.
		/// </summary>
		private bool SendBulkStatusRequestIfRequired()
		{
			var device = TracingContext;
			if( device == null )
				return false;

			if( !device.IsOnline )
			{
				ShowEmulator( TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: device is offline; aborting bulk status request." );
				return false;
			}

			if( !deviceComposition.IsComposed )
			{
				ShowEmulator( TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: device is not composed." );
				return false;
			}

			// A forced request goes out even when the state is already valid; an unforced one
			// stops here.
			if( !forceBulkStatusRequest && IsValid )
			{
				ShowEmulator( TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: state already validated." );
				return false;
			}

			ShowEmulator( TraceEventType.Verbose, "DeviceState.SendBulkStatusRequestIfRequired: sending bulk status request." );

			var requester = bulkStatusRequester;
			if( requester == null )
				return false;

			var negotiator = contractNegotiator;
			if( negotiator == null )
				return false;

			var contract = negotiator.Contract;
			if( contract == null )
			{
				ShowEmulator( TraceEventType.Warning, "DeviceState.SendBulkStatusRequestIfRequired: no comms contract." );
				return false;
			}

			// The throttler limits only the trace messages; the request itself is sent on every
			// pass.
			if( !traceThrottler.ShouldThrottle() )
			{
				if( IsValid )
					ShowEmulator( TraceEventType.Verbose,
						"Requesting states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1})."
							, GenerateControl
							, contract );
				else
					ShowEmulator( TraceEventType.Verbose,
						"Requesting initial states of PRIRORA ConMon Protocol parameters at Dante device \"{0}\" ({1})."
							, GenerateControl
							, contract );
			}

			// The request is sent and a new timer armed at once, so the request repeats every 1.5
			// to 6 seconds until FreeNode sees the reply.
			requester.AllocateBookmark( device.Name, contract );
			ScheduleBulkStatusRequest();
			return true;
		}

		/// <summary>
		/// Only the Failed status acts; Pending and Agreed changes are ignored here.
		/// </summary>
		private void OnAgreementStatusChanged( [NotNull] object sender, [NotNull] EventArgs e )
		{
			if( ( (INegotiatesCommsContract)sender ).AgreementStatus == AgreementStatus.Failed )
				Abort();
		}

		#endregion // synchronizing

		#region disposal

		/// <summary>
		/// Clears subscribers and detaches from the negotiator before releasing references, so no
		/// agreement event reaches this object after disposal.
		/// </summary>
		protected override void ReducePackage( bool disposing )
		{
			try
			{
				if( disposing )
				{
					IsValidChanged = null;

					var negotiator = contractNegotiator;
					if( negotiator != null )
						negotiator.AgreementStatusChanged -= OnAgreementStatusChanged;

					bulkStatusRequester = null;
					deviceComposition = null;
					contractNegotiator = null;
				}
			}
			finally
			{
				base.ReducePackage( disposing );
			}
		}

		#endregion // disposal

		#endregion // validated
	}

	/// <summary>
	/// Negotiates the comms contract with the device. Contract yields the provisional contract
	/// while Pending, the received one once Agreed, and null after Failed.
	/// </summary>
	internal sealed class OptionsConverterMethodTree : MethodOptionsMethodTree, INegotiatesCommsContract
	{
		#region common

		[NotNull]
		public CommsContract DetachVector
		{
			get { return provisionalContract; }
			private set
			{
				provisionalContract = value;
				ShowEmulator( TraceEventType.Verbose, "Changed to provisional contract {0}.", (object)provisionalContract ?? "none" );
			}
		}

		/// <summary>
		/// The setter only stores a value that differs from the current one.
		/// </summary>
		[CanBeNull]
		public CommsContract ReceivedContract
		{
			get { return receivedContract; }
			private set
			{
				if( value.Equals( receivedContract ) ) return;

				receivedContract = value;
			}
		}

		/// <summary>
		/// Any status other than Pending, Agreed or Failed throws NotSupportedException.
		/// </summary>
		[NotNull]
		CommsContract IProvidesCommsContract.Contract
		{
			get
			{
				switch( AgreementStatus )
				{
					case AgreementStatus.Pending:
						return DetachVector;

					case AgreementStatus.Agreed:
						return ReceivedContract;

					case AgreementStatus.Failed:
						return null;

					default:
						throw new NotSupportedException();
				}
			}
		}

		#endregion // common

		#region local

		#region static

		[NotNull]
		private static readonly Version defaultDeviceContractVersion = Version.None;
		[NotNull]
		private static readonly CommsContract defaultProvisionalContract = CommsContract.BuildWithLowestSupportedProtocolVersion( defaultDeviceContractVersion );

		#endregion // static

		#region construction

		public OptionsConverterMethodTree( [NotNull] HashSet<Version> supportedDeviceContractVersions )
		{
			// The input set is copied, so later changes by the caller do not affect negotiation.
			this.supportedDeviceContractVersions = new HashSet<Version>( supportedDeviceContractVersions );
			DetachVector = GenerateDirectory;
		}

		#endregion // construction

		#region provisional contract

		[NotNull]
		private CommsContract provisionalContract;

		[CanBeNull]
		private CommsContract receivedContract;

		/// <summary>
		/// Recomputed on every read. With supported versions {3, 1, 2} the lowest, 1, is chosen;
		/// with an empty set the static default contract is returned.
		/// </summary>
		[NotNull]
		public CommsContract GenerateDirectory =>
			supportedDeviceContractVersions.Count != 0
				? CommsContract.BuildWithLowestSupportedProtocolVersion( supportedDeviceContractVersions.OrderBy( version => version ).First() )
				  : defaultProvisionalContract;

		#endregion // provisional contract

		#region agreement status

		private AgreementStatus agreementStatus;

		public AgreementStatus AgreementStatus
		{
			get { return agreementStatus; }
			private set
			{
				if( agreementStatus == value )
					return;

				agreementStatus = value;
				OnAgreementStatusChanged();
			}
		}

		/// <summary>
		/// Every change, including a change to Pending, raises AgreementStatusChanged; only Agreed
		/// and Failed are also traced. Any other status value throws ArgumentOutOfRangeException.
		/// </summary>
		private void OnAgreementStatusChanged()
		{
			switch( AgreementStatus )
			{
				case AgreementStatus.Agreed:
					ShowEmulator( TraceEventType.Verbose,
						"Agreed PRIRORA ConMon Protocol contract with Dante device \"{0}\" ({1}).", GenerateControl, ReceivedContract );
					RaiseAgreementStatusChanged();
					break;

				case AgreementStatus.Failed:
					ShowEmulator( TraceEventType.Warning,
						"Failed to agree PRIRORA ConMon Protocol contract with Dante device \"{0}\"; received {1}, support {2}, provisional contract was {3}."
						, GenerateControl
						, (object)ReceivedContract ?? "none"
						, supportedDeviceContractVersions.Count > 0 ? supportedDeviceContractVersions.AsString() : "(none specified)"
						, (object)DetachVector ?? "none" );
					RaiseAgreementStatusChanged();
					break;

				default:
					throw new ArgumentOutOfRangeException();
				case AgreementStatus.Pending:
					RaiseAgreementStatusChanged();
					break;
			}
		}

		#endregion // agreement status

		#region versions

		[NotNull]
		private readonly HashSet<Version> supportedDeviceContractVersions;

		/// <summary>
		/// Returns a copy, so callers cannot change the set used by IsSupported.
		/// </summary>
		public HashSet<Version> SupportedDeviceContractVersions => new HashSet<Version>( supportedDeviceContractVersions );

		#endregion // versions

		#region agreement

		/// <summary>
		/// Marks the agreement as failed; returns false when it had already failed. The status is
		/// set before the provisional contract is cleared, so the failure trace still shows the
		/// provisional contract.
		/// </summary>
		public bool CopyRegistry()
		{
			if( AgreementStatus == AgreementStatus.Failed )
				return false;

			AgreementStatus = AgreementStatus.Failed;
			DetachVector = null;

			return true;
		}

		/// <summary>
		/// The first reported contract decides the agreement. A later report that equals it just
		/// returns whether the agreement stands; a different one cancels the agreement and returns
		/// false, and once Failed every call returns false.
		/// </summary>
		public bool DisconnectNode( CommsContract contract )
		{
			if( AgreementStatus == AgreementStatus.Failed )
				return false;

			if( ReceivedContract == null )
				return AcceptReceivedContract( contract );

			if( !contract.Equals( ReceivedContract ) )
			{
				ShowEmulator( TraceEventType.Error
					, "Reported different contracts ({0} then {1}); cancelling existing agreement."
					, ReceivedContract
					, contract );

				CopyRegistry();
			}

			return AgreementStatus == AgreementStatus.Agreed;
		}

		private bool AcceptReceivedContract( CommsContract contract )
		{
			ReceivedContract = contract;
			return EvaluateReceivedContract();
		}

		/// <summary>
		/// The provisional contract is cleared in finally, after the status change, so the Failed
		/// trace can still report it and Contract no longer falls back to it.
		/// </summary>
		private bool EvaluateReceivedContract()
		{
			try
			{
				if( IsSupported( ReceivedContract ) )
				{
					AgreementStatus = AgreementStatus.Agreed;
					return true;
				}
				AgreementStatus = AgreementStatus.Failed;

				return false;
			}
			finally
			{
				DetachVector = null;
			}
		}

		/// <summary>
		/// A contract is supported when its protocol version does not exceed the highest supported
		/// one and its device contract version is in the supported set; with an empty set it must
		/// equal Version.None.
		/// </summary>
		private bool IsSupported( CommsContract contract )
		{
			var hsp = ProtocolVersioning.HighestSupportedVersion;
			if( hsp.CompareTo( contract.ProtocolVersion ) < 0 )
				return false;

			var dcv = contract.DeviceContractVersion;

			return supportedDeviceContractVersions.Count == 0
				? dcv.Equals( defaultDeviceContractVersion )
				  : supportedDeviceContractVersions.Contains( dcv );
		}

		#endregion // agreement

		#region events

		public event EventHandler AgreementStatusChanged;

		private void RaiseAgreementStatusChanged()
		{
			var handler = AgreementStatusChanged;
			handler?.Invoke( this, EventArgs.Empty );
		}

		#endregion // events

		#region disposal

		/// <summary>
		/// Drops every subscriber and empties the supported set, after which GenerateDirectory
		/// returns the default provisional contract.
		/// </summary>
		protected override void ReducePackage( bool disposing )
		{
			try
			{
				if( disposing )
				{
					AgreementStatusChanged = null;
					supportedDeviceContractVersions.Clear();
				}
			}
			finally
			{
				base.ReducePackage( disposing );
			}
		}

		#endregion // disposal

		#endregion // local
	}
}
