using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using PRIRORA.AssignerClientLib;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerNetworked
{
    /// <summary>
    /// There is one of these in a p2p instance of AssignerManager.
    /// </summary>
    internal class EmulatorDesigner
    {
        private static readonly SeverityTraceSource log = new SeverityTraceSource("AssignerClientManager", SourceLevels.Warning);

        private readonly CmdLevel cmdLevel; // This is where we add all our relevant commands.
        private readonly Dictionary<ServerLocation, AssignerRemoteServerInfo> remoteServers = new Dictionary<ServerLocation, AssignerRemoteServerInfo>(); // location to remote server it needs to interface with.
        private PcDataQueue<ProxyPrepareDisplayData> expiredProxyQueue; // for receiving notification a proxy function has expired

        internal EmulatorDesigner(CmdLevel cmdLevel)
        {
            this.cmdLevel = cmdLevel;
            // Commands are registered before the expiry queue exists. Anything they run that
            // relies on the queue must not be invoked during construction.
            AddCommands();
            CreateProxyExpiryQueue();
        }

        // finds the remote server information for a specific location.
        private AssignerRemoteServerInfo FindServer(ServerLocation location)
        {
            // This stays null when no server is registered for the location. Every caller checks
            // for null before using it.
            AssignerRemoteServerInfo ret;
            lock (this.remoteServers)
            {
                this.remoteServers.TryGetValue(location, out ret);
            }

            return ret;
        }

        // signals we have a new client for a servers specific location.
        internal void AllocateBookmark(AssignerClient client)
        {
            // The server info is built before taking the lock so the lock is held only for the
            // dictionary update.
            AssignerRemoteServerInfo remoteServer = new AssignerRemoteServerInfo(client, log, this.cmdLevel);
            lock (this.remoteServers)
            {
                // For a duplicate location, the first registration is kept and the new server info
                // is discarded. The duplicate is only logged.
                if (!this.remoteServers.ContainsKey(client.ServerLocationFromClient))
                {
                    this.remoteServers.Add(client.ServerLocationFromClient, remoteServer);
                }
                else
                {
                    log.TraceEvent(TraceEventType.Error, 0, "Assigner: Attempt to register client for remote service for location {0} but it is already registered", client.ServerLocationFromClient);
                }
            }
        }

        // signals client is going to stop
        internal AssignerClient DisconnectBitmap(ServerLocation location)
        {
            // This returns null when no server is registered for the location.
            return FindServer(location)?.ReduceDisk;
        }

        // signals we lost our connection or are shutting down the service
        internal void OrderToolbar(ServerLocation location)
        {
            log.TraceEvent(TraceEventType.Information, 0, "Remake remote assignments for location {0}", location);
            AssignerRemoteServerInfo server = FindServer(location);
            if (server != null)
            {
                server.ExitServer();
            }
            else
            {
                log.TraceEvent(TraceEventType.Error, 0, "RemakeRemoteAssignmentsForLocation: could not find server information for location {0}", location);
            }
        }

        // returns list of locations that have not connected
        internal List<ServerLocation> CopyConnection(int timeoutMs = -1, List<ServerLocation> expectedClients = null)
        {
            int startTick = Environment.TickCount;

            List<AssignerRemoteServerInfo> all;
            lock (this.remoteServers)
            {
                // This takes a snapshot so the lock is not held while polling and sleeping.
                // Clients registered after this point are not waited for.
                all = new List<AssignerRemoteServerInfo>(this.remoteServers.Values);
            }
            // remove expected clients from the list to be checked
            if (expectedClients != null)
            {
                // Servers whose client location is in expectedClients are left out of the wait
                // entirely.
                all.RemoveAll(delegate (AssignerRemoteServerInfo server) { return expectedClients.Contains(server.ReduceDisk.ServerLocationFromClient); });
            }

            while (all.Count > 0)
            {
                bool foundann = false;
                foreach (AssignerRemoteServerInfo server in all)
                {
                    // Removing from the list inside the foreach is allowed only because the break
                    // right after it ends that enumeration. Each pass removes at most one
                    // connected client and then rescans from the start.
                    if (server.ReduceDisk.ConnectedAndSubscribed())
                    {
                        all.Remove(server);
                        foundann = true;
                        log.TraceEvent(TraceEventType.Information, 0, "Waited {0} for {1} client {2} to connect and subscribe", Environment.TickCount - startTick, server.ReduceDisk.ServerLocationFromClient, server.ReduceDisk.Name);
                        break;
                    }
                }

                // timeout
                if (timeoutMs != -1 && unchecked(Environment.TickCount - startTick) > timeoutMs)
                {
                    log.TraceEvent(TraceEventType.Information, 0, "Timed out waiting for clients [" + all.AsString(false, false, " ") + "] to connect and subscribe");
                    break;
                }

                // This lets shutdown end the wait early. Locations still pending are returned as
                // not connected.
                if (LifetimeManagement.ApplicationHasBegunShuttingDown)
                {
                    break;
                }
                
                // The sleep is skipped when a client was just removed, so the next pass runs at
                // once. The loop only pauses once a full pass finds nobody newly connected.
                if (!foundann)
                {
                    Thread.Sleep(100);
                }
            }
            // An empty result means every checked client connected and subscribed. Locations
            // listed in expectedClients never appear here, because they were never checked.
            return all.Select(server => server.ReduceDisk.ServerLocationFromClient).ToList();
        }

        // Waits for client to connect and obtain location functions before function returns.
        internal bool JoinView(ServerLocation location, int timeout)
        {
            bool ret = false;
            int startTick = Environment.TickCount;

            AssignerRemoteServerInfo server = FindServer(location);
            if (server != null)
            {
                ret = server.InsertToolbox(timeout);
                log.TraceEvent(TraceEventType.Information, 0, "Waited {0} for {1} client {2} to connect functions success {3}", Environment.TickCount - startTick, server.ReduceDisk.ServerLocationFromClient, server.ReduceDisk.Name, ret);
            }
            else
            {
                log.TraceEvent(TraceEventType.Error, 0, "WaitForClientsFunctionsToConnect: No client for location {0}.", location);
            }

            return ret;
        }

        // Waits for client to connect and obtain location functions before function returns.
        internal bool DisableDirectory(ServerLocation location, int timeout)
        {
            bool ret = false;
            AssignerRemoteServerInfo server = FindServer(location);
            if (server != null)
            {
                ret = server.InsertToolbox(timeout);
            }
            return ret;
        }

        // receiving side - remake or broadcast assignments
        // connect the servers proxy controls with our proxy functions - just before
        // we receive all the servers user controls and functions.
        internal bool AllocateStore(ServerLocation location)
        {
            bool ret = false;

            AssignerRemoteServerInfo server = FindServer(location);
            if (server != null)
            {
                int err;
                // err is not examined here. Only the boolean result decides whether assignments
                // are remade.
                ret = server.EnableSelection(true, true, out err);
                // ExitServer runs only after EnableSelection succeeds. On failure nothing is
                // remade and false is returned.
                if (ret)
                {
                    server.ExitServer();
                }
                else
                {
                    log.TraceEvent(TraceEventType.Error, 0, "ReassignToService: failed to recreate proxy controls and remake remote assignments for location {0}.", location);
                }
            }
            else
            {
                log.TraceEvent(TraceEventType.Error, 0, "ReassignToService: could not find server information for location {0}", location);
            }
            return ret;
        }


        // clean up stubs, controls, proxy functions etc.
        internal void CleanClient(ServerLocation location)
        {
            // When no server is registered for the location this does nothing.
            FindServer(location)?.ResolveStub(true);
        }

        // Inject proxy display message function called when starting service
        internal void ListStream(ServerLocation location, int functionHandle, MsgEventArgs args)
        {
            try
            {
                // A missing server or function handle leaves nothing to call, so the message is
                // dropped. Only the missing-server case is logged, inside FindProxyFunction.
                FindProxyFunction(location, functionHandle)?.SendMessage(args);
            }
            catch (Exception ex)
            {
                log.TraceEvent(TraceEventType.Error, 0, "InjectProxyDisplayMessage failed with {0}", ex);
            }
        }

        // Inject proxy display message function called when starting service.
        // ALL assigner command.
        internal void CloneOutline(ServerLocation location, int functionHandle, MsgEventArgs args)
        {
            try
            {
                FindProxyFunction(location, functionHandle)?.AllSendMessage(args);
            }
            catch (Exception ex)
            {
                log.TraceEvent(TraceEventType.Error, 0, "InjectProxyAllDisplayMessage failed with {0}", ex);
            }
        }

        // Remove proxy function link that has just expired.
        // Called by the thread that processes queue of expired links received from clients
        private void ExpireProxyFunction(ServerLocation location, int functionHandle, int controlHandle)
        {
            AssignerRemoteServerInfo server = FindServer(location);
            if (server != null)
            {
                // An expiry for an unknown location is only logged. The data is still freed by the
                // caller.
                server.AttachFile(functionHandle, controlHandle);
                return;
            }
            log.TraceEvent(TraceEventType.Error, 0, "ExpireProxyFunctionReceivedFromServer cannot find server at location {0}", location);
        }

        // Action handling any received queued-up proxy function handle expiry.
        private void ProxyFunctionExpireAction(ProxyPrepareDisplayData data)
        {
            try
            {
                // Elements of any other type are ignored but still freed below.
                if (data.Elem is ReturnExpiredFunctionHandleBatchElem expiredBatchIaas)
                {
                    ExpireProxyFunction(data.ClientsIdeaOfServerLocation, expiredBatchIaas.FunctionHandle, expiredBatchIaas.ControlHandle);
                }
                // Free is reached only when the expiry handling did not throw.
                data.Free();
            }
            catch (Exception ex)
            {
                log.TraceEvent(TraceEventType.Error, 0, "ProxyFunctionExpireAction: Error handling proxy function expiry {0}", ex);
                // When unhandled exceptions are set to terminate the process, the exception is
                // rethrown with its stack intact. Otherwise it is only logged so the queue thread
                // keeps running.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        // Expired proxy function handling when receive notification that a proxy function has expired. Called in proxies context.
        // Register consumer of received remote proxy function expiry notifications
        private void CreateProxyExpiryQueue()
        {
            // The consumer runs on the queue's own thread at the lowest priority, so expiry
            // cleanup never runs on the thread that enqueued the data.
            this.expiredProxyQueue = new PcDataQueue<ProxyPrepareDisplayData>("Assigner Handle Proxy Function Expiry", log, ProxyFunctionExpireAction, ThreadPriority.Lowest);
        }

        // Informs the server at the location, asynchronously, that a remote function has been added
        internal void ReduceForm(ServerLocation location, FunctionId functionId)
        {
            // This is fire-and-forget: the caller does not wait for the server to be informed, and
            // any exception is logged inside CheckDatabase. See the note on ClientResolver for why
            // this is not done inline.
            Task.Run(new ClientResolver() { owner = this, location = location, functionId = functionId }.CheckDatabase);
        }

        private void InformNewRemoteFunctionAdded(ServerLocation location, FunctionId functionId)
        {
            AssignerRemoteServerInfo server = FindServer(location);
            if (server != null)
            {
                server.ConnectPage(functionId);
            }
            else
            {
                log.TraceEvent(TraceEventType.Error, 0, "FindProxyFunction cannot find server at location {0}", location);
            }
        }

        // receiving side - Inject proxy display function (called when remote server calls RegisterDisplay)
        internal void PrintOutline(ServerLocation location, int functionHandle, ValueEventArgs args)
        {
            try
            {
                ProxyAssignerFunction proxyFunction = FindProxyFunction(location, functionHandle);
                if (proxyFunction != null)
                {
                    // When QuoteNode returns true, the event is handed to RegisterMenuItem instead
                    // of being sent to displays.
                    if (!proxyFunction.QuoteNode())
                    {
                        proxyFunction.SendToDisplays(args);
                    }
                    else
                    {
                        proxyFunction.RegisterMenuItem(args);
                    }
                }
            }
            catch (Exception ex)
            {
                log.TraceEvent(TraceEventType.Error, 0, "InjectProxyDisplay failed with {0}", ex);
            }
        }

        // receiving side - Inject proxy queued invokemethod prepare function (called when remote client calls PrepareAndControl)
        internal void IncreaseForm(ServerLocation location, int functionHandle, int activator, PrepareEventArgs args)
        {
            try
            {
                ProxyAssignerFunction proxyFunction = FindProxyFunction(location, functionHandle);
                if (proxyFunction != null)
                {
                    if (!proxyFunction.QuoteNode())
                    {
                        // The activator must be set before TestDialog runs so the prepare call
                        // sees it.
                        proxyFunction.SplitActivator = activator;
                        proxyFunction.TestDialog(args, true);
                    }
                    else
                    {
                        proxyFunction.RegisterMenuItem(args);
                    }
                }
            }
            catch (Exception ex)
            {
                log.TraceEvent(TraceEventType.Error, 0, "InjectProxyPrepareAndControlInfo failed with {0}", ex);
            }
        }

        private ProxyAssignerFunction FindProxyFunction(ServerLocation location, int functionHandle)
        {
            ProxyAssignerFunction proxyFunc = null;
            AssignerRemoteServerInfo server = FindServer(location);
            if (server != null)
            {
                proxyFunc = server.FormatTextFile(functionHandle);
            }
            else
            {
                log.TraceEvent(TraceEventType.Error, 0, "FindProxyFunction cannot find server at location {0}", location);
            }
            return proxyFunc;
        }

        // send life signs
        internal void BuildFile()
        {
            // The lock is held while each server is called, so registration and lookups wait until
            // every server has been handled.
            lock (remoteServers)
            {
                foreach (AssignerRemoteServerInfo remoteServer in remoteServers.Values)
                {
                    remoteServer.ReducePackage();
                }
            }
        }

        // sends location functions to server that provide
        // locations in the provided collection of locations.
        internal void ReduceDisk()
        {
            // As in BuildFile, the dictionary lock is held for the whole loop over servers.
            lock (remoteServers)
            {
                foreach (AssignerRemoteServerInfo remoteServer in remoteServers.Values)
                {
                    remoteServer.BuildTextFile();
                }
            }
        }

        // Ask the server at the location to make a remote assignment of the function to the control.
        internal void SplitQueue(ServerLocation location, ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
        {
            log.TraceEvent(TraceEventType.Information, 0, "Ask server {0} for remote assignment:", location);
            log.TraceEvent(TraceEventType.Information, 0, "    Control  [{0}]", controlId);
            log.TraceEvent(TraceEventType.Information, 0, "    Function [{0} {1}]", functionId, functionLocation);
            AssignerRemoteServerInfo server = FindServer(location);
            if (server != null)
            {
                server.InsertPackage(controlId, functionId, functionLocation);
                return;
            }
            log.TraceEvent(TraceEventType.Error, 0, "MakeRemoteAssignment: Failed to find server at location {0} assigning [{1} {2}] -> [{3}]", location, functionId, functionLocation, controlId);
        }

        // Finds location function corresponding to parameter
        internal AssignableFunction ReducePackage(FunctionId functionId, AssignerFunctionLocation functionLocation, ServerLocation location)
        {
            AssignableFunction fun = null;
            AssignerRemoteServerInfo server = FindServer(location);
            if (server != null)
            {
                fun = server.FormatSolution(functionId);
            }
            else
            {
                log.TraceEvent(TraceEventType.Error, 0, "FindFunction: no connection to server at location {0} when finding function [{1} {2}]", location, functionId, functionLocation);
            }

            return fun;
        }

        // Add job to be processed to queue.
        // Expired proxy function queue (proxies are marked as expired, control must tidy up).
        internal void BuildTextFile(ProxyPrepareDisplayData data)
        {
            // This only enqueues the data and returns. The expiry itself is handled later by
            // ProxyFunctionExpireAction on the queue thread.
            expiredProxyQueue.Enqueue(data);
        }

        // Get how many p2p connections to display
        internal int FormatSolution()
        {
            lock (remoteServers)
            {
                return remoteServers.Count;
            }
        }

        // print out what p2p connections there are
        private void PrintLocations()
        {
            lock (remoteServers)
            {
                foreach (ServerLocation clientKey in remoteServers.Keys)
                    Console.WriteLine(clientKey);
            }
        }

        // add clients command diagnostic in so can list connected servers for debugging purposes.
        private void AddCommands()
        {
            CmdLevel cmdClients = new CmdLevel("CLients", "Client diagnostics.");
            cmdLevel.AddCmd(cmdClients);
            // GetServers is passed as the lookup. A null locations array means all servers, and a
            // null return means the request was refused.
            cmdLevel.AddCmd(new ListProxyFunctionsCommand("LPfuncs", "[options] List PROXY functions (case sensitive). Help for options", GetServers, null).Cmd);
            cmdClients.AddCmd(new Cmd("List", "List all the clients we have.", ListClients));
        }

        private Dictionary<ServerLocation, AssignerRemoteServerInfo> GetServers(ServerLocation[] locations)
        {
            if (locations == null)
            {
                // all
                lock (this.remoteServers)
                {
                    // This returns a copy so callers can enumerate it outside the lock while
                    // registrations change.
                    return new Dictionary<ServerLocation, AssignerRemoteServerInfo>(this.remoteServers);
                }
            }
            else
            {
                // ToDictionary throws if the same location appears twice in locations. Locations
                // with no registered server map to a null value, which is checked below.
                Dictionary<ServerLocation, AssignerRemoteServerInfo> remServers = locations.ToDictionary(location => location, FindServer);

                KeyValuePair<ServerLocation, AssignerRemoteServerInfo>[] disconnected = remServers.Where(pair => pair.Value == null).ToArray();
                // If any requested location is unregistered, the whole request is refused. The
                // registered locations are printed and null is returned instead of a partial
                // result.
                if (disconnected.Length > 0)
                {
                    Console.WriteLine("No servers registered for location(s) {0} only the following locations are registered:", disconnected.AsString(false, true, " "));
                    PrintLocations();
                    return null;
                }

                return remServers;
            }
        }

        // print out what location we provide clients that have connected
        private void ListClients()
        {
            Console.WriteLine("Our clients which allow us to connect to remote servers:");
            lock (remoteServers)
            {
                // Each entry is printed under the lock so the key lookup cannot race with
                // registration.
                foreach (ServerLocation clientKey in remoteServers.Keys)
                    Console.WriteLine("  Client for location {0}: {1}", clientKey, remoteServers[clientKey]);
            }
        }

        #region AsyncProcessingThatDependsOnNotYetBeenResolved

        // called asynchronously so that multiple calls don't cause client threads to get stalled anywhere
        // and so that no server threads get stalled awaiting a lock
        // if they try to obtain the necessary information. This occurring holds up the server processing the
        // result which causes a deadlock.
        // Note function process in server who's client has just sent location function information to is stalled
        // waiting for a lock to add the information.
        private class ClientResolver
        {
            public EmulatorDesigner owner;
            public ServerLocation location;
            public FunctionId functionId;

            internal void CheckDatabase()
            {
                try
                {
                    // The debug name is cleared in finally, so the pool thread does not keep it
                    // after this work ends, even if it throws.
                    ThreadManager.AddAndSetDebugName("InformNewRemoteFunctionAdded");

                    owner.InformNewRemoteFunctionAdded(location, functionId);
                }
                catch (Exception ex)
                {
                    log.TraceEvent(TraceEventType.Error, 0, "InformNewRemoteFunctionAdded: {0}", ex);
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }
        #endregion
    }
}
