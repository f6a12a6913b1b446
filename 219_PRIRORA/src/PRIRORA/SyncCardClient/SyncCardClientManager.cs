/*
 * Forwards events from a local sync card to a server over a duplex WCF client that reconnects by
 * itself, and passes the server's callbacks back to the card through the callback handler. The
 * constructor wires up the connection-state and surface ID events, starts connecting, hooks the
 * card's data events and registers console commands. Each outgoing call needs a surface ID and a
 * live connection, and takes the client object lock and then ClientLock; otherwise the data is
 * dropped. Subscription and the one-time detection notice are retried from both the surface ID and
 * the connection events, and are reset on disconnect.
 */
#region using
using System;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;
#endregion

namespace PRIRORA.SyncCardClient
{
    // Manages the Sync Card client
    //
    // The implementation tries to hide the complexity of 
    // dealing with servers coming and going. 
    public class SyncCardClientManager
    {
        // The WCF proxy and various bits of state.
        // The code can cope with disconnections and surface ID changes.
        private readonly ConnectedDuplexManagedClient<ISyncCardService, ISyncCardServiceCallback>
            m_ConnectedDuplexManagedEventClient;

        /// <summary>
        /// The same instance is handed to the duplex client as its callback target and kept here so
        /// CallbackHandlerShow can print what the server has sent.
        /// </summary>
        private readonly SyncCardServiceCallbackHandler m_SyncCardServiceCallbackHandler;
        /// <summary>
        /// Serialises the check-then-set of m_Subscribed, so the surface ID handler and the
        /// connection handler cannot both call Subscribe at once.
        /// </summary>
        private readonly object m_SyncRoot = new object();
        /// <summary>
        /// True once Subscribe succeeded for the current connection; cleared on disconnect so the
        /// next connection subscribes again.
        /// </summary>
        private bool m_Subscribed;
        /// <summary>
        /// Set on every SendSyncCardDetected attempt, even one that could not reach the server, and
        /// never cleared, so later surface ID or connection events know to retry the notice.
        /// </summary>
        private bool m_SyncCardDetected;
        /// <summary>
        /// Set only after SyncCardDetected reaches the server, so the detection is sent at most
        /// once per connection even though several paths call SendSyncCardDetected.
        /// </summary>
        private bool m_SyncCardDetectedSent;

        public SyncCardClientManager(ISyncCard syncCard, NetworkComponentType networkComponentType)
        {
            // The callback handler is created and stored in its field within this one expression;
            // the client uses the named-pipe binding with authentication off.
            m_ConnectedDuplexManagedEventClient =
                new ConnectedDuplexManagedClient<ISyncCardService, ISyncCardServiceCallback>(
                    m_SyncCardServiceCallbackHandler = new SyncCardServiceCallbackHandler(syncCard), networkComponentType,
                    typeof(ISyncCardService).ToString(), authenticate: false,
                    bindings: Bindings.MakeSyncCardNetPipeBinding());

            // Hooked before StartConnecting so the first transition to Connected is not missed.
            m_ConnectedDuplexManagedEventClient.ConnectionStateHasChanged += ClientOnConnectionStateHasChanged;
            m_ConnectedDuplexManagedEventClient.StartConnecting();

            // Before we return, the SurfaceId control will have receieved the surface ID which means we can get
            // a valid surface ID immediately
            NetworkConnectionManager.Instance.SurfaceIdChanged += OnSurfaceIdChanged;

            // Get the events going to our cmdInterp
            syncCard.RawMidiDataArrived += OnRawMidiDataArrived;
            syncCard.GpiInputDataArrived += OnGpiInputDataArrived;
            syncCard.TimecodeDataArrived += OnTimecodeDataArrived;
            // This event only covers detection after this point, so the check below handles a card
            // that was already present.
            syncCard.SyncCardDetected += OnSyncCardDetected;

            // The send can still fail here if the connection is not up yet, but m_SyncCardDetected
            // stays true, so the connection handler sends it later.
            if (syncCard.SyncCardIsDetected)
            {
                SendSyncCardDetected();
            }

            BuildCmdInterp();
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SyncCardClientManager");

        // When the SyncCard gets data
        private void OnRawMidiDataArrived(object sender, RawMidiDataEventArgs eventArgs)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "OnRawMidiDataArrived: Got raw MIDI data: {0}", eventArgs);

            // Without a surface ID the MIDI data is discarded, not queued.
            var surfaceId = NetworkConnectionManager.Instance.GetSurfaceId();
            if (surfaceId == null) return;
            try
            {
                // Lock order is the client object first, then ClientLock; every server call in
                // this class follows it, and keeping the order avoids deadlocks between these
                // handlers.
                lock (m_ConnectedDuplexManagedEventClient)
                {
                    if (m_ConnectedDuplexManagedEventClient.Connected())
                    {
                        lock (m_ConnectedDuplexManagedEventClient.ClientLock)
                        {
                            TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                                "OnRawMidiDataArrived: Passing MIDI data to server: {0}", eventArgs);

                            // The surface ID is cast to short for the service call.
                            m_ConnectedDuplexManagedEventClient.Client.RawMidiDataArrived((short)surfaceId, eventArgs);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Exceptions from the WCF call are logged and swallowed, so they never reach the
                // sync card code that raised the event.
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "OnRawMidiDataArrived: Failed with {0}", x);
            }
        }

        // When the SyncCard gets data
        private void OnGpiInputDataArrived(object sender, GpiInputDataEventArgs eventArgs)
        {
            // Same pattern as the MIDI handler, with only errors traced.
            var surfaceId = NetworkConnectionManager.Instance.GetSurfaceId();
            if (surfaceId == null) return;
            try
            {
                lock (m_ConnectedDuplexManagedEventClient)
                {
                    if (m_ConnectedDuplexManagedEventClient.Connected())
                    {
                        lock (m_ConnectedDuplexManagedEventClient.ClientLock)
                        {
                            m_ConnectedDuplexManagedEventClient.Client.GpiInputDataArrived((short)surfaceId, eventArgs);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "OnGpiInputDataArrived: Failed with {0}", x);
            }
        }

        // When the SyncCard gets data
        private void OnTimecodeDataArrived(object sender, TimecodeDataEventArgs eventArgs)
        {
            // Same pattern as the MIDI handler, with only errors traced.
            var surfaceId = NetworkConnectionManager.Instance.GetSurfaceId();
            if (surfaceId == null) return;
            try
            {
                lock (m_ConnectedDuplexManagedEventClient)
                {
                    if (m_ConnectedDuplexManagedEventClient.Connected())
                    {
                        lock (m_ConnectedDuplexManagedEventClient.ClientLock)
                        {
                            m_ConnectedDuplexManagedEventClient.Client.TimecodeDataArrived((short)surfaceId,
                                eventArgs);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "OnTimecodeDataArrived: Failed with {0}", x);
            }
        }

        private void OnSyncCardDetected(object sender, EventArgs eventArgs)
        {
            SendSyncCardDetected();
        }

        /// <summary>
        /// Records that a card exists, then tells the server once per connection if a surface ID
        /// and a connection are available; otherwise it returns quietly and relies on a later event
        /// to call it again.
        /// </summary>
        private void SendSyncCardDetected()
        {
            m_SyncCardDetected = true;
            var surfaceId = NetworkConnectionManager.Instance.GetSurfaceId();
            if (surfaceId == null) return;
            try
            {
                lock (m_ConnectedDuplexManagedEventClient)
                {
                    if (m_ConnectedDuplexManagedEventClient.Connected())
                    {
                        lock (m_ConnectedDuplexManagedEventClient.ClientLock)
                        {
                            // Tested under ClientLock, so two callers racing here send the notice
                            // only once.
                            if (m_SyncCardDetectedSent)
                            {
                                return;
                            }
                            m_ConnectedDuplexManagedEventClient.Client.SyncCardDetected((short)surfaceId);
                            // Set only after the call returns; if the call throws, the flag stays
                            // false and the next surface ID or connection event retries.
                            m_SyncCardDetectedSent = true;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "OnSyncCardDetected: Failed with {0}", x);
            }
        }

        // Event handler called when the surface ID becomes available.
        private void OnSurfaceIdChanged(object sender, EventArgs eventArgs)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0,
                "SurfaceIdChanged: Called...");

            // Covers a surface ID that arrives after the connection; for example, if Subscribe
            // failed on connect because the ID was null, it succeeds here.
            lock (m_SyncRoot)
            {
                if (!m_Subscribed)
                {
                    m_Subscribed = Subscribe();
                }
            }

            // Only call task if sync card has been detected
            if (m_SyncCardDetected)
            {
                SendSyncCardDetected();
            }
        }

        // Event handler for when the connection changes.
        // Used to drive (re)-publishing and (re)-subscribing.
        private void ClientOnConnectionStateHasChanged(object sender, ConnectionStateChangedEventArgs eventArgs)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0,
                $"ClientOnConnectionStateHasChanged: {eventArgs}");

            // On disconnect the else branch clears both m_Subscribed and m_SyncCardDetectedSent
            // without taking m_SyncRoot, so a reconnect redoes both steps.
            if (eventArgs.Connected)
            {
                // If we are (re)-connecting to the server, repeat the subscription process. 
                lock (m_SyncRoot)
                {
                    if (!m_Subscribed)
                    {
                        // Stores false when the surface ID is missing or the call fails, so the
                        // next event tries again.
                        m_Subscribed = Subscribe();
                    }
                }

                // Only call task if sync card has been detected
                if (m_SyncCardDetected)
                {
                    // Resends only if a card was seen; m_SyncCardDetectedSent stops a duplicate
                    // when the surface ID handler already sent it on this connection.
                    SendSyncCardDetected();
                }
            }
            else
            {
                // Clear the subscription state - we are no longer subscribed.
                m_Subscribed = false;
                // The next server must be told about the card again.
                m_SyncCardDetectedSent = false;
            }
        }


        // Attempt to subscribe to the server
        private bool Subscribe()
        {
            // Returns false for a missing surface ID, a dropped connection or a thrown exception,
            // and true only after the server's Subscribe call returns.
            var surfaceId = NetworkConnectionManager.Instance.GetSurfaceId();
            if (surfaceId == null)
            {
                return false;
            }

            try
            {
                lock (m_ConnectedDuplexManagedEventClient)
                {
                    if (m_ConnectedDuplexManagedEventClient.Connected())
                    {
                        lock (m_ConnectedDuplexManagedEventClient.ClientLock)
                        {
                            TraceSource.TraceEvent(TraceEventType.Information, 0,
                                "Subscribe: Calling WCF subscribe.");
                            m_ConnectedDuplexManagedEventClient.Client.Subscribe((short)surfaceId);
                            // Returning from inside both locks releases them on the way out.
                            return true;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "Subscribe: Failed with {0}", x);
            }
            return false;
        }

        // Build the cmd interpreters level
        void BuildCmdInterp()
        {
            // Registers a "SyncCardClientManager" level with three diagnostic commands in the
            // shared interpreter.
            var cmdLevel = new CmdLevel("SyncCardClientManager", "Manages the Sync Card Client");
            cmdLevel.AddCmd(new Cmd("Version", "Get the version of the server the AS is running", ServerVersion));
            cmdLevel.AddCmd(new Cmd("Client", "Show information regarding the state of the client", ClientShow));
            cmdLevel.AddCmd(new Cmd("CallbackHandler", "Show information on the callback handler; what's the server sent us", CallbackHandlerShow));
            Singleton<Interp>.Instance.AddCmd(cmdLevel);
        }

        // Get the server version
        void ServerVersion()
        {
            // The version request goes to the server synchronously under both locks, so data
            // forwarding waits until it returns.
            lock (m_ConnectedDuplexManagedEventClient)
            {
                if (m_ConnectedDuplexManagedEventClient.Connected())
                {
                    lock (m_ConnectedDuplexManagedEventClient.ClientLock)
                    {
                        Console.WriteLine("Server returns version {0}",
                            m_ConnectedDuplexManagedEventClient.Client.SyncCardServiceVersion());
                    }
                }
                else
                {
                    Console.WriteLine("Can't get version - not connected.");
                }
            }
        }

        // Show the state of the client
        void ClientShow()
        {
            Console.WriteLine("Client information:");
            // Reads the client's state without taking either lock.
            m_ConnectedDuplexManagedEventClient.Show("  ");
        }

        // Ask the callback handler what the server has sent us
        void CallbackHandlerShow()
        {
            Console.WriteLine("Callback handler information:");
            // Prints the last values the server pushed to the handler.
            m_SyncCardServiceCallbackHandler.Show("    ");
        }
    }
}
