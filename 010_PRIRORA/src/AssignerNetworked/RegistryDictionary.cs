/*
 * Keeps one AssignerRemoteServerInfo per ServerLocation, filled in when an AssignerClient
 * registers, and routes calls for a location to that entry. Work from the assigner side (making
 * assignments, finding functions, waiting for connections, reassigning) and messages from servers
 * (proxy display commands, proxy calls, prepare info, new functions) all go through GetInfo, which
 * returns null for an unknown location and leads to an error trace or no action. Expiry notices
 * from servers are queued and handled one at a time by ProcessProxyFunctionExpireData, and news of
 * an added remote function is handled on a thread-pool task. Diagnostic console commands are
 * registered on the CmdLevel given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.AssignerClientLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerNetworked
{

    /// <summary>
    /// When clients connect, we get them to register a dictionaries ito which we can make an endpoint -> client lookup
    /// When we get requests for functions we do the lookup and handle the request
    /// </summary>
    // ReSharper disable once InconsistentNaming
    class RegistryDictionary
    {
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AssignerClientManager", SourceLevels.Information);
        /// <summary>
        /// Maps each location to its server info and is also the lock object; every read or write
        /// of it in this class happens inside lock (endpointLookup).
        /// </summary>
        readonly Dictionary<ServerLocation, AssignerRemoteServerInfo> endpointLookup = new Dictionary<ServerLocation, AssignerRemoteServerInfo>();

        /// <summary>
        /// Used to register the diagnostic commands and passed into each AssignerRemoteServerInfo
        /// this class creates.
        /// </summary>
        readonly CmdLevel cmdLevel;

        /// <summary>
        /// Set once by the constructor; EnqueueProxyFunctionNotificationData depends on it being
        /// set.
        /// </summary>
        PcDataQueue<ProxyPrepareDisplayData> proxyFunctionNotificationDataQueue;

        internal RegistryDictionary(CmdLevel cmdLevel)
        {
            this.cmdLevel = cmdLevel;
            SetupCommands();
            SetupProxyFunctionNotificationDataQueue();
        }

        /// <summary>
        /// Check our info and if not there emulate the old behaviour for code safety
        /// </summary>
        AssignerRemoteServerInfo GetInfo(ServerLocation location)
        {
            // Stays null when TryGetValue finds no entry, so callers must handle null for
            // locations that never registered.
            AssignerRemoteServerInfo result;
            lock (endpointLookup)
            {
                endpointLookup.TryGetValue(location, out result);
            }

            return result;
        }

        #region These are called by the AssignerClients
        internal void RegisterClientForRemoteService(AssignerClient client)
        {
            // The info is built before taking the lock, so a duplicate registration still
            // constructs an object that is then dropped.
            AssignerRemoteServerInfo info = new AssignerRemoteServerInfo(client, traceSource, cmdLevel);
            var location = client.ServerLocationFromClient;
            lock (endpointLookup)
            {
                // The first registration for a location is kept; a second one is only logged as an
                // error and does not replace it.
                if (endpointLookup.ContainsKey(location))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "Assigner: Attempt to register client for remote service for location {0} but it is already registered", location);
                }
                else
                {
                    endpointLookup.Add(location, info);
                }
            }
        }

        internal AssignerClient UpdateClientForRemoteService(ServerLocation location)
        {
            // Returns the client already registered for the location, or null when there is none;
            // nothing is created or updated.
            return GetInfo(location)?.Client;
        }

        internal void RemakeRemoteAssignmentsForLocation(ServerLocation location)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "Remake remote assignments for location {0}", location);

            AssignerRemoteServerInfo info = GetInfo(location);

            if (info != null)
                info.RemakeRemoteAssignments();
            else
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "RemakeRemoteAssignmentsForLocation: could not find server information for location {0}", location);
        }

        /// <summary>
        /// Waits until each registered client (or only those whose location is in locations)
        /// reports ConnectedAndSubscribed, and returns the locations still waiting, so an empty
        /// list means all connected. timeLimit -1 waits without limit; shutdown also ends the wait
        /// early.
        /// </summary>
        internal List<ServerLocation> WaitForClientForRemoteServices(int timeLimit = -1, List<ServerLocation> locations = null)
        {
            int timeStarted = Environment.TickCount;

            List<AssignerRemoteServerInfo> clients;
            lock (endpointLookup)
            {
                // Copies the values under the lock so the polling loop below runs without holding
                // it; clients that register after this point are not waited on.
                clients = new List<AssignerRemoteServerInfo>(endpointLookup.Values);
            }

            // If we are limiting which clients to wait on filter 
            if (locations != null)
                clients.RemoveAll(x => !locations.Contains(x.Client.ServerLocationFromClient));

            while (clients.Count > 0)
            {
                bool somethingDone = false;

                // Each pass removes at most one connected client and then rechecks at once; with
                // three clients of which two are connected, two passes remove one each, and only
                // the third pass, finding nothing, leads to the 100 ms sleep.
                foreach (var info in clients)
                {
                    if (info.Client.ConnectedAndSubscribed())
                    {
                        // Removing from the list being enumerated is only allowed because the loop
                        // breaks right after; continuing the foreach would throw.
                        clients.Remove(info);
                        somethingDone = true;
                        traceSource.TraceEvent(TraceEventType.Information, 0, "Waited {0} for {1} client {2} to connect and subscribe",
                            Environment.TickCount - timeStarted,
                                info.Client.ServerLocationFromClient, 
                                info.Client.Name);
                        break;
                    }
                }

                // TickCount wraps roughly every 24.9 days, so the elapsed time is taken as a
                // difference, which stays correct across the wrap. For example, with timeStarted 1000
                // and timeLimit 5000, the wait gives up once TickCount passes 6000.
                if (timeLimit != -1 && unchecked(Environment.TickCount - timeStarted) > timeLimit)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "Timed out waiting for clients [" +
                                                                 clients.AsString(false, false) + "] to connect and subscribe");
                    break;
                }
                if (LifetimeManagement.ApplicationHasBegunShuttingDown)
                    break;

                if (!somethingDone)
                    System.Threading.Thread.Sleep(100);
            }

            // Only clients that never connected within the wait remain here.
            return clients.Select(x => x.Client.ServerLocationFromClient).ToList();
        }


        /// <summary>
        /// Returns false without waiting when the location has no registered info; otherwise the
        /// wait and its result come from the info, and the elapsed time is traced.
        /// </summary>
        internal bool WaitForClientsFunctionsToConnect(ServerLocation location, int timeLimitMs)
        {
            bool success = false;
            int timeStarted = Environment.TickCount;

            AssignerRemoteServerInfo info = GetInfo(location);

            if (info != null)
            {
                success = info.WaitForClientsFunctionsToConnect(timeLimitMs);
                traceSource.TraceEvent(TraceEventType.Information, 0, "Waited {0} for {1} client {2} to connect functions success {3}",
                    Environment.TickCount - timeStarted,
                        info.Client.ServerLocationFromClient,
                        info.Client.Name,
                        success);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "WaitForClientsFunctionsToConnect: No client for location {0}.",
                    location);
            }

            return success;
        }

        /// <summary>
        /// Waits for the location's functions to connect within timeLimitMs and reports that
        /// result; an unknown location gives false with no trace.
        /// </summary>
        internal bool ReassignToService(ServerLocation location, int timeLimitMs)
        {
            bool success = false;

            AssignerRemoteServerInfo info = GetInfo(location);

            if (info != null)
            {
                success = info.WaitForClientsFunctionsToConnect(timeLimitMs);
            }

            return success;
        }

        /// <summary>
        /// Asks the info to recreate its proxy functions and remake assignments with all three
        /// flags true, then on success calls RemakeRemoteAssignments once more; failure or an
        /// unknown location is logged and gives false.
        /// </summary>
        internal bool ReassignToServiceForce(ServerLocation location)
        {
            bool success = false;

            AssignerRemoteServerInfo info = GetInfo(location);

            if (info != null)
            {
                success = info.RecreateProxyFunctionsAndRemakeRemoteAssignments(true, true, true, out _);
                if (success)
                {
                    info.RemakeRemoteAssignments();
                }
                else
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "ReassignToService: failed to recreate proxy controls and remake remote assignments for location {0}.",
                        location);
            }
            else
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "ReassignToService: could not find server information for location {0}", location);

            return success;
        }

        internal void ShowBeaconToService(ServerLocation location, bool showBeacon)
        {
            // An unknown location makes this do nothing, with no trace.
            AssignerRemoteServerInfo info = GetInfo(location);
            info?.ShowBeacon(true, showBeacon);
        }
        #endregion commands and notifications we send to servers

        #region commands we receive from servers
        /// <summary>
        /// We have instructed the client to make a Proxy control .. he tells us it's done
        /// </summary>
        internal void InjectProxyDisplayCreationCommand(ServerLocation location, 
            int controlHandle, 
            MsgEventArgs control)
        {
            try
            {
                // The proxy function is looked up by controlHandle; when none is found the message
                // is dropped, and any exception from sending is logged rather than passed to the
                // caller.
                GetProxyFunction(location, controlHandle)?.SendMessage(control);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "InjectProxyDisplayMessage failed with {0}", ex);
            }
        }

        /// <summary>
        /// We have instructed the client to set all the controls properties .. he tells us it's done
        /// </summary>

        internal void InjectProxyDisplayAllCommand(ServerLocation location, 
            int controlHandle, 
            MsgEventArgs control)
        {
            try
            {
                // Same lookup and error handling as the creation command, but the message goes
                // through AllSendMessage.
                GetProxyFunction(location, controlHandle)?.AllSendMessage(control);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "InjectProxyAllDisplayMessage failed with {0}", ex);
            }
        }
        /// <summary>
        /// Hands the function and control handles back to the location's info so it can release
        /// them; called only from the expiry queue handler.
        /// </summary>
        private void ExpireProxyFunctionReceivedFromServer(ServerLocation location,
            int functionHandle,
            int controlHandle)
        {
            AssignerRemoteServerInfo info = GetInfo(location);

            if (info!=null)
                info.ReturnProxyFunctionHandleAndControlHandle(functionHandle, controlHandle);
            else
                traceSource.TraceEvent(TraceEventType.Error, 0, 
                    "ExpireProxyFunctionReceivedFromServer cannot find server at location {0}", location);
        }

        /// <summary>
        /// Runs for each item taken from the expiry queue; only
        /// ReturnExpiredFunctionHandleBatchElem elements lead to an expiry, other element types are
        /// just freed.
        /// </summary>
        void ProcessProxyFunctionExpireData(ProxyPrepareDisplayData data)
        {
            try
            {
                if (data.Elem is ReturnExpiredFunctionHandleBatchElem retExpire)
                {
                    ExpireProxyFunctionReceivedFromServer(data.ClientsIdeaOfServerLocation, retExpire.FunctionHandle, retExpire.ControlHandle);
                }

                // Free runs after handling whatever the element type, so each item that is
                // processed without an exception is released.
                data.Free();
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "ProxyFunctionExpireAction: Error handling proxy function expiry {0}", ex);
                // When this flag is false the exception is only logged and handling continues with
                // later items.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        void SetupProxyFunctionNotificationDataQueue()
        {
            // The queue is given ProcessProxyFunctionExpireData as its handler and runs at the
            // lowest thread priority, so expiry work gives way to other threads.
            proxyFunctionNotificationDataQueue = new PcDataQueue<ProxyPrepareDisplayData>(
                "Assigner Handle Proxy Function Expiry",
                traceSource,
                ProcessProxyFunctionExpireData,
                ThreadPriority.Lowest);
        }

        internal void EnqueueProxyFunctionNotificationData(ProxyPrepareDisplayData data)
        {
            // Only adds the data to the queue; handling happens later in
            // ProcessProxyFunctionExpireData.
            proxyFunctionNotificationDataQueue.Enqueue(data);
        }
        void CreateNewRemoteFunction(
            ServerLocation location,
            FunctionId nf)
        {
            AssignerRemoteServerInfo info = GetInfo(location);

            if (info != null)
                info.CreateNewRemoteFunction(nf);
            else
                traceSource.TraceEvent(TraceEventType.Error, 0, 
                    "FindProxyFunction cannot find server at location {0}", location);
        }


        internal void InformNewRemoteFunctionAdded(ServerLocation location, FunctionId nf)
        {
            // Task.Run lets the caller return before the function is created; exceptions are
            // logged inside the task, and the debug name set for the thread is cleared in finally
            // whatever the outcome.
            Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName(@"InformNewRemoteFunctionAdded");
                    CreateNewRemoteFunction(location, nf);
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "InformNewRemoteFunctionAdded: {0}", ex);
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }

        /// <summary>
        /// We have instructed the client to make a proxy function .. he tells us it's done
        /// </summary>
        internal void CallProxyFunction(ServerLocation location, 
            int functionHandle,
            int callControlHandle, 
            ValueEventArgs control)
        {
            try
            {
                ProxyAssignerFunction function = GetProxyFunction(location, functionHandle);

                // Comparing with true handles a null function: an emulator is run locally, a
                // non-emulator gets a proxy call, and when no function is found nothing is called.
                if (function?.IsEmulator() == true)
                    function.CallProxyEmulatorLocally(control);
                else
                    function?.CallProxyFunction(control);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "InjectProxyDisplay failed with {0}",ex);
            }
        }

        /// <summary>
        /// We have instructed the client to make a proxy function .. he tells us it's done
        /// </summary>
        internal void SetProxyPrepareInfo(ServerLocation location, 
            int functionHandle, 
            int controlHandle, 
            PrepareEventArgs control)
        {
            try
            {
                ProxyAssignerFunction function = GetProxyFunction(location, functionHandle);

                // Emulators get the prepare arguments passed to their local call; for other
                // functions controlHandle is stored in LoadBitmap before PrepareProxy so the
                // prepare step sees it.
                if (function?.IsEmulator() == true)
                    function.CallProxyEmulatorLocally(control);
                else if (function != null)
                {
                    function.LoadBitmap = controlHandle;
                    function.PrepareProxy(control, true);
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "InjectProxyPrepareAndControlInfo failed with {0}", ex);
            }
        }

        /// <summary>
        /// Returns null, after an error trace, when the location is unknown; when the location is
        /// known, the result is whatever FindProxyFunction returns for the handle.
        /// </summary>
        ProxyAssignerFunction GetProxyFunction(ServerLocation location, 
            int functionHandle)
        {
            ProxyAssignerFunction function = null;

            AssignerRemoteServerInfo info = GetInfo(location);
            if (info != null)
                function = info.FindProxyFunction(functionHandle);
            else
                traceSource.TraceEvent(TraceEventType.Error, 0, 
                    "FindProxyFunction cannot find server at location {0}", location);

            return function;
        }
        #endregion

        #region Called by assigner
        /// <summary>
        /// Reset is we are reconnecting to location as an "impostor" rather the remote client
        /// </summary>
        internal void ResetEverything()
        {
            // Each info is reset while the lock is held, so no registration can change the set
            // during the loop; the entries themselves stay in the dictionary.
            lock (endpointLookup)
            {
                foreach (var info in endpointLookup)
                    info.Value.Reset();
            }
        }

        internal void Clear()
        {
            // Like ResetEverything, but calls Clear on each entry; the location-to-info mapping
            // stays as it is.
            lock (endpointLookup)
            {
                foreach (var info in endpointLookup)
                    info.Value.Clear();
            }
        }

        internal void MakeRemoteAssignment(ServerLocation location,
            ControlId replaceId,
            FunctionId realFunctionId,
            AssignerFunctionLocation realFunctionLocation)
        {
            // These Verbose traces are written before the lookup, so they appear even when the
            // location turns out to be unknown.
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Ask server {0} for remote assignment:", location);
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "    Control  [{0}]", replaceId);
            traceSource.TraceEvent(TraceEventType.Verbose, 0, @"    Function [{0} {1}]", realFunctionId, realFunctionLocation);

            AssignerRemoteServerInfo info = GetInfo(location);

            if (info != null)
                info.MakeRemoteAssignment(replaceId, realFunctionId, realFunctionLocation);
            else
                traceSource.TraceEvent(TraceEventType.Error, 0, 
                    "MakeRemoteAssignment: Failed to find server at location {0} assigning [{1} {2}] -> [{3}]", 
                    location, realFunctionId, realFunctionLocation, replaceId);
        }

        /// <summary>
        /// The lookup uses only functionId and location; functionLocation appears only in the error
        /// message, and null is returned when the location is not registered.
        /// </summary>
        internal AssignableFunction FindFunction(FunctionId functionId,
            AssignerFunctionLocation functionLocation,
            ServerLocation location)
        {
            AssignableFunction function = null;

            AssignerRemoteServerInfo info = GetInfo(location);
            if (info != null)
                function = info.FindFunction(functionId);
            else
                traceSource.TraceEvent(TraceEventType.Error, 0, 
                    "FindFunction: no connection to server at location {0} when finding function [{1} {2}]", 
                    location, functionId, functionLocation);

            return function;
        }

        internal int RegisteredClientCount()
        {
            lock (endpointLookup)
            {
                return endpointLookup.Count;
            }
        }
        #endregion
        #region Commands

        /// <summary>
        /// Adds a CLients sublevel holding the List command, and an LPfuncs command at the top
        /// level that takes its clients from GiveRegisteredClients.
        /// </summary>
        void SetupCommands()
        {
            CmdLevel commandsServerClient;
            cmdLevel.AddCmd(commandsServerClient = new CmdLevel(@"CLients", @"Client diagnostics."));
            cmdLevel.AddCmd(new ListProxyFunctionsCommand(@"LPfuncs",
                @"[options] List PROXY functions (case sensitive). Help for options",
                GiveRegisteredClients, null).Cmd);

            commandsServerClient.AddCmd(new Cmd(@"List", @"List all the clients we have.",
                    ListClients));
        }

        private void ListClients()
        {
            Console.WriteLine(@"Our clients which allow us to connect to remote servers:");
            // The lock is held while writing to the console, so registrations wait until the
            // listing is finished.
            lock (endpointLookup)
            {
                foreach (var location in endpointLookup.Keys)
                    Console.WriteLine(@"  Client for location {0}: {1}", location, endpointLookup[location]);
            }
        }

        /// <summary>
        /// Prints every registered location; used after GiveRegisteredClients meets a location it
        /// cannot find.
        /// </summary>
        private void ShowLocationsWithoutClients()
        {
            lock (endpointLookup)
            {
                foreach (var location in endpointLookup.Keys)
                    Console.WriteLine(location);
            }
        }

        /// <summary>
        /// With no locations given, returns a copy of the whole map; otherwise it returns a map of
        /// just the requested locations, or null if any of them is unregistered.
        /// </summary>
        private Dictionary<ServerLocation, AssignerRemoteServerInfo> GiveRegisteredClients(
            ServerLocation[] locations = null)
        {
            if (locations == null)
            {
                lock (endpointLookup)
                {
                    // clone it to avoid locking the command thread
                    return new Dictionary<ServerLocation, AssignerRemoteServerInfo>(endpointLookup);
                }
            }

            // Each requested location is looked up with GetInfo, which takes the lock on its own;
            // a location listed twice makes ToDictionary throw for the duplicate key.
            var pairs = locations.ToDictionary(x => x, GetInfo);

            var badLocations = pairs.Where(p => p.Value == null).ToArray();

            // For example, asking for A and B when only A is registered prints B as missing, lists
            // the registered locations, and returns null, so the command gets no partial result.
            if (badLocations.Length > 0)
            {
                Console.WriteLine(@"No servers registered for location(s) {0} only the following locations are registered:",
                    badLocations.AsString(false, true));
                ShowLocationsWithoutClients();
                return null;
            }

            return pairs;
        }
        #endregion

    }
}
