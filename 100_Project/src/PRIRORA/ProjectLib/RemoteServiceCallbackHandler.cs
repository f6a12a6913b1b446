/*
 * Keeps a duplex connection from a project client to the project service. It starts connecting
 * whenever the client's ready state changes, subscribes the client each time the connection comes
 * up, and unsubscribes before it stops connecting on disconnect. Calls on the service proxy are
 * made under two locks, the ManagedClient object outside and its ClientLock inside, so connect,
 * disconnect and reply steps do not interleave. Connection availability is reported only after the
 * outer lock is released.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
	public class RemoteServiceCallbackHandler : ProjectServiceCallbackHandler
	{
		private const int logInstance = 1;

		public RemoteServiceCallbackHandler(Client projectClient, NetworkComponentType myAudioServerType)
			: base(projectClient)
		{
			// This object is passed as the callback instance for the IProjectServiceCallback side
			// of the duplex contract.
			ManagedClient = new ConnectedDuplexManagedClient<IProjectService, IProjectServiceCallback>(this, myAudioServerType, typeof(IProjectService).ToString(), true, ServiceBinding.GetBinding());
			ManagedClient.ConnectionStateHasChanged += OnClientConnectionStateChanged;
			ProjectClient.ReadyStateChanged += OnReadyStateChanged;
		}

		public override void DisconnectFromService()
		{
			lock (ManagedClient)
			{
				var connected = ManagedClient.Connected();
				Trace.TraceEvent(TraceEventType.Information, 0, "DisconnectFromService called: currently {0}", connected ? "Connected" : "Disconnected");
				// Unsubscribing is only tried while connected, and any exception is logged and
				// swallowed so that StopConnecting below still runs.
				if (connected)
				{
					try
					{
						lock (ManagedClient.ClientLock)
						{
							ManagedClient.Client.Unsubscribe(ProjectClient.UniqueId);
						}
						ProjectClient.ViewControl();
					}
					catch (Exception e)
					{
						Trace.TraceEvent(TraceEventType.Information, 0, "DisconnectFromService: exception {0}", e);
					}
				}
			}

			// Runs whether or not the client was connected, and outside the outer lock.
			ManagedClient.StopConnecting();
		}

		public override void ConnectToService()
		{
			ManagedClient.StartConnecting();
		}

		/// <summary>
		/// Every ready state change calls ConnectToService; the event carries no state to check.
		/// </summary>
		private void OnReadyStateChanged(object sender, EventArgs e)
		{
			ConnectToService();
		}

		private ConnectedDuplexManagedClient<IProjectService, IProjectServiceCallback> ManagedClient { get; set; }

		private void OnClientConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
		{
			bool connected;
			lock (ManagedClient)
			{
				connected = ManagedClient.Connected();
				if (connected)
				{
					Trace.TraceEvent(TraceEventType.Information, 0, "OnClientConnectionStateChanged with {0} from {1}", ProjectClient.UniqueId, ProjectClient.Details);
					try
					{
						var subscriptionData = new ClientSubscriptionData
						{
							AppType = ProjectClient.Details.Type,
							MacAddr = "null",
							IpAddr = Singleton<HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress(),
							MachineName = ProjectClient.Details.MachineName,
							ProcessId = ProjectClient.Details.ProcessId,
							Version = 1,
							NetworkGroup = ProjectClient.Details.NetworkGroup,
							NetworkIndex = ProjectClient.Details.NetworkIndex
						};
						lock (ManagedClient.ClientLock)
						{
							ManagedClient.Client.Subscribe(ProjectClient.UniqueId, subscriptionData);
						}
					}
					catch (Exception exception)
					{
						Trace.TraceEvent(TraceEventType.Error, 0, "OnClientConnectionStateChanged: exception {0}", exception);
						// A failed subscription is reported as unavailable, even though the
						// connection itself is up.
						connected = false;
					}
				}
				else
				{
					Trace.TraceEvent(TraceEventType.Information, 0, "OnClientConnectionStateChanged: Comms down for Project Client");

					// Send command mode off to mute UI controls
					((IProjectClient)ProjectClient).NotifyCommandModeChange(CommandMode.Idle);
				}
			}

			// Called after leaving the lock, with true only when the client is both connected and
			// subscribed.
			CallConnectionAvailabilityChanged(connected);
		}

		protected override void SendRequestReplyToServer(ClientWorkRequest workRequest)
		{
			lock (ManagedClient)
			{
				// While not connected, a reply is dropped with an error trace; nothing is queued
				// or retried.
				if (ManagedClient.Connected())
				{
					lock (ManagedClient.ClientLock)
					{
						ManagedClient.Client.ReturnRequestReply(ProjectClient.UniqueId, workRequest);
					}
				}
				else
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "SendRequestReplyToServer: Comms failure for Project Client");
				}
			}
		}
	}
}
