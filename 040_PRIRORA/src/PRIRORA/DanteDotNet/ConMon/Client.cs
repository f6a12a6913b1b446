using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using PRIRORA.DanteDotNet;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Profiling;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.ConMon
{
	// ReSharper disable once ClassNeverInstantiated.Global: instantiated internally
	public class Client : SolteRen.ConMon.Client
	{
		private static readonly PRIRORA.Severity.SeverityTraceSource s_traceSource =
			new PRIRORA.Severity.SeverityTraceSource("ConMonClient", SourceLevels.Information);

		private const int CONNECTING_OR_RECONNECTING_EVENTS_FOR_WEDGE = 5;
		private const uint REQUEST_TIMEOUT_MS = 10000;

		private readonly DanteRuntime m_danteRuntime;
		private readonly string m_name;
		private int m_connectingOrReconnectingCounter;
		private int m_loopCount;
		private bool m_initialized;
		private BlankRequest m_pendingClientAutoConnectRequest;
		private uint m_previousPendingRequestCount;
		private int m_previousForcedCancels;
		private int m_previousRequestCount;

		static Client()
		{
			SetTrace(s_traceSource);
		}

		public Client(
			ClientConfig config,
			DapiEnvironment dapiEnvironment,
			DanteRuntime danteRuntime)
			: base(config, dapiEnvironment)
		{
			PriroraAssert.Assert(config != null, "config != null");
			PriroraAssert.Assert(dapiEnvironment != null, "dapiEnvironment != null");
			PriroraAssert.Assert(danteRuntime != null, "danteRuntime != null");

			m_name = config.Name;
			// The threshold is in Stopwatch ticks, not milliseconds.
			Profiler = new Profiler(this) { PunctualityThresholdInTicks = 20 };
			ChannelRegistrar = new ChannelRegistrar(this);
			DeviceChannelSubscriber = new DeviceChannelSubscriber(this);
			GlobalChannelSubscriber = new GlobalChannelSubscriber(this);
			ChannelsSubscriber = new ChannelsSubscriber(this, SubscriptionsHandler);
			ConfiguredChannelSubscriptions = new ConfiguredChannelSubscriptions(this, ChannelsSubscriber);
			GlobalSubscriber = new GlobalSubscriber(this, SubscriptionsHandler);
			ConfiguredGlobalSubscriptions = new ConfiguredGlobalSubscriptions(this, GlobalSubscriber);
			VendorMessageHandlers = config.VendorMessageHandlerCollection;
			FenrovoVendorMessagesHandler = config.FenrovoVendorMessagesHandler;
			m_danteRuntime = danteRuntime;
			DanteRuntime.RegisterProcessWork(DanteRuntime.WorkType.ConMonClient, SubmitPendingRequests);
			DanteRuntime.RegisterWorkIsAvailableCallback(WorkIsAvailable);
		}

		private readonly Stopwatch m_stopwatch = new Stopwatch();
		private readonly Stopwatch m_cancelWorkStopwatch = new Stopwatch();
		private readonly Stopwatch m_submissionStopwatch = new Stopwatch();
		private readonly Stopwatch m_requestWorkStopwatch = new Stopwatch();
		private readonly ConcurrentQueue<DeferredAction> m_requestWork = new ConcurrentQueue<DeferredAction>();
		private readonly ConcurrentQueue<DeferredAction> m_cancelRequestWork = new ConcurrentQueue<DeferredAction>();
		private readonly Queue<DeferredAction> m_pendingForcedRequestCancels = new Queue<DeferredAction>();

		private DanteRuntime DanteRuntime
		{
			get { return m_danteRuntime; }
		}

		public override string Name
		{
			get { return m_name; }
		}

		public Profiler Profiler { get; }
		public ChannelRegistrar ChannelRegistrar { get; }
		public DeviceChannelSubscriber DeviceChannelSubscriber { get; }
		public GlobalChannelSubscriber GlobalChannelSubscriber { get; }
		public ChannelsSubscriber ChannelsSubscriber { get; }
		public ConfiguredChannelSubscriptions ConfiguredChannelSubscriptions { get; }
		public GlobalSubscriber GlobalSubscriber { get; }
		public ConfiguredGlobalSubscriptions ConfiguredGlobalSubscriptions { get; }

		/// <summary>
		/// The registrations for control and monitoring messages.
		/// </summary>
		public ChannelRegistrar MessagingConfiguration => ChannelRegistrar;

		/// <summary>
		/// Raised when the connection to the domain manager comes back, and when it is lost.
		/// </summary>
		public event EventHandler Reconnected;
		/// <summary>
		/// Raised after every change of <see cref="SolteRen.ConMon.Client.State"/>.
		/// </summary>
		public event EventHandler StateChanged;
		public event EventHandler Disconnected;

		public VendorMessageHandlerCollection VendorMessageHandlers
		{
			get;
			set;
		}

		internal void RequestEnableClientAutoConnect(BlankRequest clientAutoConnect, bool hasConfiguredDirectory = false)
		{
			// Only one auto-connect request may be outstanding until SubmitPendingRequests has
			// handed it to the base client.
			PriroraAssert.Assert(m_pendingClientAutoConnectRequest == null,
				"Already have a pending enable client auto-connect request.");
			m_pendingClientAutoConnectRequest = clientAutoConnect;
		}

		public void StartDiagnosticSummaryThread()
		{
			string diagnosticSummaryThreadName = Name + " diagnostic summary message loop";
			Thread diagnosticSummaryThread = new Thread(DiagnosticSummaryThreadMethod)
			{
				Name = diagnosticSummaryThreadName,
				IsBackground = true
			};
			ThreadManager.Add(diagnosticSummaryThread);
			diagnosticSummaryThread.Start();
		}

		public void StopDiagnosticSummaryThread()
		{
			StopDiagnosticSummary();
		}

		private void DiagnosticSummaryThreadMethod()
		{
			// Registers the current thread with no name, unlike StartDiagnosticSummaryThread,
			// which registers the Thread object itself.
			ThreadManager.Add((string)null);
			try
			{
				DiagnosticSummary();
			}
			catch (Exception e)
			{
				// An exception ends the loop and is logged. The finally block still stops the summary.
				s_traceSource.TraceEvent(TraceEventType.Error, 0,
					"Diagnostic summary loop failed with {0}", e);
				return;
			}
			finally
			{
				StopDiagnosticSummary();
			}
		}

		public new ushort MaxSubscriptions
		{
			get { return base.MaxSubscriptions; }
		}

		public new ushort NumSubscriptions
		{
			get { return base.NumSubscriptions; }
		}

		internal ClientSubscription GetClientSubscription(ChannelType channelType, string channelName)
		{
			return base.GetSubscription(channelType, channelName);
		}

		internal bool IsGloballySubscribed(ChannelType channelType)
		{
			return base.IsGloballySubscribedOnChannel(channelType);
		}

		internal void RequestSubscribe(SubscriptionRequest subscriptionRequest, bool trackingSession = false)
		{
			EnqueueRequestWork(() => Subscribe(subscriptionRequest), trackingSession);
		}

		internal void RequestUnsubscribe(SubscriptionRequest subscriptionRequest, bool trackingSession = false)
		{
			EnqueueRequestWork(() => Unsubscribe(subscriptionRequest), trackingSession);
		}

		internal void RequestGlobalSubscribe(GlobalSubscriptionRequest globalSubscriptionRequest, bool trackingSession = false)
		{
			EnqueueRequestWork(() => GlobalSubscribe(globalSubscriptionRequest), trackingSession);
		}

		internal void RequestGlobalUnsubscribe(GlobalSubscriptionRequest globalSubscriptionRequest, bool trackingSession = false)
		{
			EnqueueRequestWork(() => GlobalUnsubscribe(globalSubscriptionRequest), trackingSession);
		}

		public new uint ControlMessageTimeoutMs
		{
			get { return base.ControlMessageTimeoutMs; }
			set { base.ControlMessageTimeoutMs = value; }
		}

		/// <summary>
		/// Queues the message for sending on the runtime thread; true once it is queued (the
		/// request's callback tells whether it was sent).
		/// </summary>
		public bool RequestSendControlMessage(TxMessageRequest request, bool isRetry = false)
		{
			EnqueueRequestWork(() => SendControlMessage(request), isRetry);
			return true;
		}

		public bool RequestSendMonitoringMessage(TxMessageRequest request, ChannelType channelType, bool isRetry = false)
		{
			EnqueueRequestWork(() => SendMonitoringMessage(request, channelType), isRetry);
			return true;
		}

		internal void RequestRegisterForControlMessages(ValueRequest<bool> registerForControlMessagesRequest, bool trackingSession = false)
		{
			EnqueueRequestWork(() => RegisterForControlMessages(registerForControlMessagesRequest), trackingSession);
		}

		internal void RequestRegisterForMonitoringMessages(MonitoringMessageRequest registerMonitoringMessagesRequest, bool trackingSession = false)
		{
			EnqueueRequestWork(() => RegisterForMonitoringMessages(registerMonitoringMessagesRequest), trackingSession);
		}

		/// <summary>
		/// The flag picks the queue: true puts the item in m_cancelRequestWork, which
		/// TryDequeueWork drains first. The caller's member name is stored as the context shown in
		/// profiler labels.
		/// </summary>
		private void EnqueueRequestWork(Action actionToPerform, bool trackingSession = false, [CallerMemberName] string context = "")
		{
			(trackingSession ? m_cancelRequestWork : m_requestWork)
				.Enqueue(new DeferredAction(actionToPerform, context));
		}

		/// <summary>
		/// Queues the work of a client component; false, and nothing queued, while the client is
		/// not connected unless the work is to wait for it.
		/// </summary>
		internal bool EnqueueComponentWork(Action actionToPerform, bool queueIfClientUnavailable, string workName)
		{
			if (!queueIfClientUnavailable && State != ClientState.Connected)
			{
				return false;
			}

			m_requestWork.Enqueue(new DeferredAction(actionToPerform, workName));
			return true;
		}

		private void EnqueueCancelWork(Action actionToPerform, [CallerMemberName] string context = "")
		{
			m_pendingForcedRequestCancels.Enqueue(new DeferredAction(actionToPerform, context));
		}

		/// <summary>
		/// Reports work while DAPI still has requests pending, so the submit pass keeps running and
		/// can cancel timed-out requests even after both queues are empty.
		/// </summary>
		public bool WorkIsAvailable()
		{
			return PendingRequestCount > 0 || m_pendingForcedRequestCancels.Count > 0 || !IsWorkQueueEmpty;
		}

		private bool SubmitPendingRequests(uint timeout)
		{
			// Cleared after submission so the assert in RequestEnableClientAutoConnect lets the
			// next request in. If EnableClientAutoConnect throws, the field stays set and is
			// submitted again on the next pass.
			if (m_pendingClientAutoConnectRequest != null)
			{
				base.EnableClientAutoConnect(m_pendingClientAutoConnectRequest);
				m_pendingClientAutoConnectRequest = null;
			}

			// The pending auto-connect request is submitted above even while disconnected, since
			// it is what lets the client connect. Queued work waits until State is Connected.
			if (State != ClientState.Connected)
			{
				return true;
			}

			m_stopwatch.Restart();

			// There is a small chance we have requests enqueued, but the client has still not processed
			// the RegisterMonitoringMessages (and RegisterControlMessages) request sent up on connection.
			uint newPendingRequestCount = PendingRequestCount;
			if (newPendingRequestCount != m_previousPendingRequestCount)
			{
				m_previousPendingRequestCount = newPendingRequestCount;
				Trace.TraceEvent(TraceEventType.Verbose, 0,
					"SubmitPendingRequests: DAPI pending request count {0}, request collection count {1}",
					newPendingRequestCount, RequestCollectionCount);
			}

			// Each stage gets whatever remains of the caller's budget, so later stages can receive
			// zero or a negative limit. With a negative limit their loops yield before doing any
			// work, and the work stays queued for the next call. For example, with timeout 20 and
			// 15 ms spent cancelling, submission gets 5 ms.
			CancelTimedOutRequests(timeout - m_stopwatch.ElapsedMilliseconds);
			SubmitCancelWork(timeout - m_stopwatch.ElapsedMilliseconds);
			SubmitRequestWork(timeout - m_stopwatch.ElapsedMilliseconds);

			m_stopwatch.Stop();

			return true;
		}

		private void CancelTimedOutRequests(long timeout)
		{
			m_cancelWorkStopwatch.Restart();

			bool isCompletedFuly = true;
			uint requestsCancelled = 0;
			// Only requests older than REQUEST_TIMEOUT_MS (10 s) are touched. They are not
			// cancelled here; the cancel is queued in m_pendingForcedRequestCancels and runs in
			// SubmitCancelWork, so the request collection is not changed while it is being
			// enumerated.
			foreach (Request request in GetRequestCollection())
			{
				if (request.Age > REQUEST_TIMEOUT_MS)
				{
					// The budget is checked only when an expired request is found, so a long run
					// of young requests never triggers the yield. An expired request skipped by
					// the break is found again on a later pass.
					if (m_cancelWorkStopwatch.ElapsedMilliseconds > timeout)
					{
						isCompletedFuly = false;
						Trace.TraceEvent(TraceEventType.Verbose, 0,
							"CancelTimedOutRequests - yielding after {0} items in {1} ms", requestsCancelled,
							m_cancelWorkStopwatch.ElapsedMilliseconds);
						break;
					}

					try
					{
						EnqueueCancelWork(() => CancelRequest(request, true),
							nameof(CancelTimedOutRequests));
						requestsCancelled++;
					}
					catch (Exception e)
					{
						Trace.TraceEvent(TraceEventType.Error, 0, "CancelTimedOutRequests failed with {0}", e);
					}
				}
			}

			m_cancelWorkStopwatch.Stop();

			if (requestsCancelled > 0)
			{
				long duration = m_cancelWorkStopwatch.ElapsedMilliseconds;
				Trace.TraceEvent(TraceEventType.Verbose, 0,
					"CancelTimedOutRequests ended. {0,2} requests in {1,3} ms {2}",
					requestsCancelled, duration,
					isCompletedFuly ? "C" : "A");
			}
		}

		private void SubmitCancelWork(long timeLimit)
		{
			m_submissionStopwatch.Restart();

			// Logs only when the queue length differs from the last logged value, so an unchanged
			// backlog does not produce a trace line on every pass.
			if (m_pendingForcedRequestCancels.Count != m_previousForcedCancels)
			{
				Trace.TraceEvent(TraceEventType.Verbose, 0,
					"SubmitCancelWork started. {0} items currently queued. Allowed duration {1} ms.",
					m_pendingForcedRequestCancels.Count, timeLimit);
				m_previousForcedCancels = m_pendingForcedRequestCancels.Count;
			}

			uint cancelsProcessed = 0;
			// m_pendingForcedRequestCancels is a plain Queue, so enqueue, dequeue and the Clear on
			// disconnect must all run on the thread that calls SubmitPendingRequests and
			// HandleStateChanged.
			while (m_pendingForcedRequestCancels.Count > 0)
			{
				if (m_submissionStopwatch.ElapsedMilliseconds > timeLimit)
				{
					Trace.TraceEvent(TraceEventType.Verbose, 0,
						"SubmitCancelWork - yielding after {0} items in {1} ms", cancelsProcessed,
						m_submissionStopwatch.ElapsedMilliseconds);
					break;
				}

				try
				{
					DeferredAction cmd = m_pendingForcedRequestCancels.Dequeue();
					Profiler.Run(cmd.Action, "SubmitCancelWork (" + cmd.Context + ")");
				}
				catch (Exception ex)
				{
					s_traceSource.TraceEvent(TraceEventType.Error, 0,
						$"Failed to invoke cancel work with {ex}");
				}

				// Counted even when the action threw, so a failing cancel still uses up budget and
				// is dropped, never retried.
				cancelsProcessed++;
			}

			m_submissionStopwatch.Stop();

			if (cancelsProcessed > 0)
			{
				long duration = m_submissionStopwatch.ElapsedMilliseconds;
				Trace.TraceEvent(TraceEventType.Verbose, 0,
					"SubmitCancelWork complete. {0,2} requests in {1,3} ms", cancelsProcessed, duration);
			}
		}

		private void SubmitRequestWork(long timeLimit)
		{
			m_requestWorkStopwatch.Restart();

			/* If the queues are not empty and the Client DAPI is able to receive new requests, we still might not process
			   them for certain time because of the rate limiter */
			if (QueuedWorkCount != m_previousRequestCount)
			{
				Trace.TraceEvent(TraceEventType.Verbose, 0,
					"SubmitRequestWork started. {0} items currently queued. Allowed duration {1} ms.",
					QueuedWorkCount, timeLimit);
				m_previousRequestCount = QueuedWorkCount;
			}

			bool isCompletedFuly = true;
			uint requestsSubmitted = 0;
			// Stops at ActiveRequestsLimit so no more requests are put in flight than DAPI allows.
			// Remaining work stays queued until responses bring PendingRequestCount back down.
			while (PendingRequestCount < ActiveRequestsLimit && !IsWorkQueueEmpty)
			{
				if (m_requestWorkStopwatch.ElapsedMilliseconds > timeLimit)
				{
					isCompletedFuly = false;
					Trace.TraceEvent(TraceEventType.Verbose, 0,
						"SubmitRequestWork - yielding after {0} requests in {1} ms", requestsSubmitted,
						m_requestWorkStopwatch.ElapsedMilliseconds);
					break;
				}

				try
				{
					// This sends through DAPI; if too many requests are already queued in DAPI a client exception will
					//   be thrown and we must handle that here (e.g. do we retry or tell the user?)
					if (TryDequeueWork(out var nextWorkItem) && nextWorkItem != null)
					{
						Profiler.Run(nextWorkItem.Action, "SubmitRequestWork (" + nextWorkItem.Context + ")");
					}
				}
				catch (Exception ex)
				{
					// We rely on expiring cancels to not end up in here in a timing condition. If someone
					//	 calls CancelRequest directly, that will be out of sync and we can crash as we have no control of request
					// state.
					Trace.TraceEvent(TraceEventType.Error, 0,
						string.Format("Failed to invoke request work with {0}", ex));
				}

				// Counted even when the dequeue found nothing or the action threw. A failed item
				// is not re-enqueued.
				requestsSubmitted++;
			}

			m_requestWorkStopwatch.Stop();

			if (requestsSubmitted > 0)
			{
				long duration = m_requestWorkStopwatch.ElapsedMilliseconds;
				Trace.TraceEvent(TraceEventType.Verbose, 0,
					"SubmitRequestWork ended. {0,2} requests in {1,3} ms {2}", requestsSubmitted, duration,
					isCompletedFuly ? "C" : "A");
			}
		}

		protected override void ProcessSubscriptionChanges(ClientSubscription[] changedSubscriptions)
		{
			// The base runs first so the device subscriber sees the subscription state after the
			// change.
			base.ProcessSubscriptionChanges(changedSubscriptions);
			DeviceChannelSubscriber.UpdateActiveSubscriptionsFromResponse(changedSubscriptions);
		}

		protected override void ProcessControlMessage(RxMessage message)
		{
			base.ProcessControlMessage(message);

			// Vendor handlers run before event listeners. An exception from a handler is caught
			// and logged in HandleVendorMessage, so listeners still get the message.
			HandleControlMessage(message);
			Profiler.Raise(ReceivedControlMessage, new ControlMessageEventArgs(message),
				nameof(ProcessControlMessage));
		}

		protected override void ProcessMonitoringMessage(ChannelType channelType, ChannelDirection channelDirection,
			RxMessage message)
		{
			base.ProcessMonitoringMessage(channelType, channelDirection, message);

			HandleMonitoringMessage(channelType, channelDirection, message);
			Profiler.Raise(ReceivedMonitoringMessage,
				new MonitoringMessageEventArgs(message, channelType, channelDirection),
				nameof(ProcessMonitoringMessage));
		}

		protected override void ProcessMeteringMessage(ChannelDirection channelDirection, MeteringRxMessage message)
		{
			base.ProcessMeteringMessage(channelDirection, message);
			OnReceivedMeteringMessage(new MeteringMessageEventArgs(message));
		}

		protected override void HandleStateChanged(ClientState oldState)
		{
			base.HandleStateChanged(oldState);

			bool clientIsConnected = State == ClientState.Connected;

			if (clientIsConnected)
			{
				// Relax a bit. The DAPI is progressing, i.e. we're not wedging!?
				m_connectingOrReconnectingCounter = 0;
			}
			else
			{
				// Only a Connecting to Reconnecting transition counts. The counter resets only
				// when the state reaches Connected, so the fifth such transition without an
				// intervening connection counts as a wedge.
				if (State == ClientState.ReconnectPending && oldState == ClientState.Connecting)
				{
					// DAPI does not warn when it falls back to connecting (did fail to reconnect to DDM)
					// Indeed that failed event might only be visible in trace. Eventually DAPI will reconnect.
					// To know whether we're stuck in the connection disconnect loop let's detect whether
					// DAPI was deemed not to be progressing. Note: Caller has tried to filter out this event in
					// debug mode.
					if (++m_connectingOrReconnectingCounter == CONNECTING_OR_RECONNECTING_EVENTS_FOR_WEDGE)
					{
						m_connectingOrReconnectingCounter = 0;
						m_loopCount++;

						// Throttling only limits the error trace. The restart below is requested
						// on every detected loop.
						if (!ExpBackoffThrottler.ShouldThrottle(m_loopCount))
						{
							s_traceSource.TraceEvent(TraceEventType.Error, 0, string.Format(
								"Detected reconnect pending loop. Attempt {0} to reset ConMon service.",
								m_loopCount));
						}

						// The null-conditional skips the restart when no service manager is
						// available, and the task is not awaited.
						ServiceManager.ServiceManagement?.RestartServiceAsync("conmon");
					}
				}
			}

			// Before the first connection nothing is restored or invalidated. The first Connected
			// only sets m_initialized.
			if (m_initialized)
			{
				bool oldStateConnected = (oldState == ClientState.Connected);
				if (clientIsConnected)
				{
					if (!oldStateConnected)
					{
						// Connection to domain manager re-established
						RestoreChannelSubscriptions("ConMon Client reconnected");
						Reconnected?.Invoke(this, EventArgs.Empty);
					}
				}
				else
				{
					if (oldStateConnected)
					{
						// We've lost connection to domain manager!
						InvalidateChannelSubscriptions("ConMon Client disconnected");
						// Cancels queued before the disconnect refer to requests of the lost
						// session, so they are dropped rather than run after reconnecting.
						m_pendingForcedRequestCancels.Clear();
						Disconnected?.Invoke(this, EventArgs.Empty);
					}
				}
			}
			else
			{
				if (clientIsConnected)
				{
					// StartMonitoring path handles any initial subscription, due to ordering of methods
					m_initialized = true;
				}
			}

			StateChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void HandleDomainChangingEvent()
		{
			base.HandleDomainChangingEvent();
			InvalidateChannelSubscriptions("domain changing");
			DanteAPI.Browser.HandleDomainChanging();
		}

		protected override void HandleDomainChangedEvent()
		{
			base.HandleDomainChangedEvent();
			RestoreChannelSubscriptions("domain changed");
		}

		protected override void HandleDdmConnectionChangedEvent(bool ddmIsConnected)
		{
			base.HandleDdmConnectionChangedEvent(ddmIsConnected);

			if (ddmIsConnected)
			{
				RestoreChannelSubscriptions("DDM (re)connected");
			}
			else
			{
				InvalidateChannelSubscriptions("DDM disconnected");
			}
		}

		private void RestoreChannelSubscriptions(string reason)
		{
			s_traceSource.TraceEvent(TraceEventType.Verbose, 0,
				"Restoring channel registrations and subscriptions because {0}", reason);
			ChannelRegistrar.RemakeRegistrations();
			GlobalChannelSubscriber.ResubscribeAll();
			DeviceChannelSubscriber.ResubscribeAll();
		}

		private void InvalidateChannelSubscriptions(string reason)
		{
			s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Invalidating channel subscriptions because {0}",
				reason);
			DeviceChannelSubscriber.InvalidateAll();
		}

		/// <summary>
		/// The contract for the provided action is to process the current message and do nothing else.
		/// </summary>
		/// <param name="message">Incoming ConMon message</param>
		private void HandleVendorMessage(RxMessage message, Action<VendorMessageHandler> actionToPerform)
		{
			PriroraAssert.Assert(message != null, "message != null");
			PriroraAssert.Assert(actionToPerform != null, "actionToPerform != null");

			VendorMessageHandler vendorMessageHandler =
				VendorMessageHandlers?.GetHandler(message.Head.VendorId);
			// Messages from vendors without a registered handler, or any message once
			// VendorMessageHandlers is null after dispose, are ignored.
			if (vendorMessageHandler == null)
			{
				return;
			}

			try
			{
				actionToPerform(vendorMessageHandler);
			}
			catch (Exception ex)
			{
				// The message body is logged only in development mode. Otherwise only the
				// exception text is written.
				string message2Log = ProcessUtil.IsInDevelopmentMode
					? $"\n{ex}\n{message.Body}"
					: ex.Message;
				Trace.TraceEvent(TraceEventType.Error, 0,
					"Client encountered exception processing message from id={0} [vendor={1}]: {2}.",
					message.Head.SourceDeviceId,
					vendorMessageHandler.VendorId,
					message2Log);
			}
		}

		private void HandleControlMessage(RxMessage message)
		{
			PriroraAssert.Assert(message != null, "message != null");

			HandleVendorMessage(message, vendorMessageHandler => vendorMessageHandler.HandleControlMessage(message));
		}

		private void HandleMonitoringMessage(ChannelType channelType,
			ChannelDirection channelDirection,
			RxMessage message)
		{
			PriroraAssert.Assert(message != null, "message != null");

			HandleVendorMessage(message,
				vendorMessageHandler =>
					vendorMessageHandler.HandleMonitoringMessage(message, channelType, channelDirection));
		}

		public event EventHandler<ControlMessageEventArgs> ReceivedControlMessage;
		public event EventHandler<MonitoringMessageEventArgs> ReceivedMonitoringMessage;
		public event EventHandler<MeteringMessageEventArgs> ReceivedMeteringMessage;

		protected virtual void OnReceivedMeteringMessage(MeteringMessageEventArgs e)
		{
			Profiler.Raise(ReceivedMeteringMessage, e, nameof(OnReceivedMeteringMessage));
		}

		public override string ToString()
		{
			return $"ConMon Client \"{Name}\" [{State}]";
		}

		protected override void Dispose(bool canDisposeManagedResources)
		{
			// Teardown runs only when this check passes. Otherwise disposal is handed to the
			// runtime asynchronously, and this method is expected to be called again.
			if (DanteRuntime.IsOnRuntimeThread())
			{
				try
				{
					if (canDisposeManagedResources)
					{
						ReceivedControlMessage = null;
						ReceivedMonitoringMessage = null;
						ReceivedMeteringMessage = null;
						Reconnected = null;
						Disconnected = null;
						ConfiguredGlobalSubscriptions.Dispose();
						GlobalSubscriber.Dispose();
						ConfiguredChannelSubscriptions.Dispose();
						ChannelsSubscriber.Dispose();
						VendorMessageHandlers = null;
						// Unhooks the same WorkIsAvailable and stream registrations made in the
						// constructor, so the runtime no longer calls into a disposed client.
						DanteRuntime.UnregisterWorkIsAvailableCallback(WorkIsAvailable);
						DanteRuntime.UnregisterProcessWork(DanteRuntime.WorkType.ConMonClient, SubmitPendingRequests);
						Profiler.Dispose();
					}
				}
				finally
				{
					// The base dispose runs even if the managed cleanup above throws.
					base.Dispose(canDisposeManagedResources);
				}
			}
			else
			{
				// This is async; must only post while destroying
				DanteRuntime.DisposeOnRuntimeThread(this);
			}
		}

		/// <summary>
		/// Have we processed all work queued?
		/// </summary>
		private bool IsWorkQueueEmpty
		{
			get { return m_cancelRequestWork.IsEmpty && m_requestWork.IsEmpty; }
		}

		/// <summary>
		/// How many work items are queued?
		/// </summary>
		private int QueuedWorkCount
		{
			// Each count is taken separately from a concurrent queue, so the sum is only
			// approximate while other threads are enqueuing. It is used only to decide when to
			// write the trace line.
			get { return m_cancelRequestWork.Count + m_requestWork.Count; }
		}

		/// <summary>
		/// Take the next enqueued work
		/// </summary>
		/// <remarks>
		/// Prioritisation is based on the nature of wedge scenarios:
		/// We want to be able to 'cancel' if the device goes away, so we take forced cancels first, requests second
		/// as wedge techniques will lead to forced cancels due to lack of answer (304), so we want to take the cancel
		/// often or we'll not deal with the condition we're trying to override.
		/// Similarly, if we don't take requests frequently, we'll be in a position to cancel the requests instead.
		/// Hence, cancels first, requests second.
		/// </remarks>
		private bool TryDequeueWork(out DeferredAction stack)
		{
			// Drains m_cancelRequestWork before m_requestWork; both are ConcurrentQueues so
			// enqueuers on other threads never block this loop. If both are empty, stack ends as
			// null and false is returned.
			return m_cancelRequestWork.TryDequeue(out stack) || m_requestWork.TryDequeue(out stack);
		}
	}
}
