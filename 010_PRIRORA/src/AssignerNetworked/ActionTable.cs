/*
 * Keeps a table of remote-server clients keyed by server location and routes each location-based
 * request to the matching AssignerRemoteServerInfo, logging an error through one shared trace
 * source when a location is not registered. Clients enter through DisposeGroup, and later calls
 * look them up under a lock on the dictionary, so registration and lookup may come from different
 * threads. Expired proxy function handles arrive through ToggleDirectory, go onto a low-priority
 * queue and are released by ExitPackage. The constructor also registers console diagnostic
 * commands that list clients and proxy functions through this table.
 */
using PRIRORA.AssignerClientLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.AssignerNetworked
{
    class ActionTable
    {
        /// <summary>
        /// Parent command level that CloneStub adds the diagnostic commands to; it is also passed
        /// to every AssignerRemoteServerInfo made in DisposeGroup.
        /// </summary>
        readonly CmdLevel reasonCount;

        /// <summary>
        /// Registered clients by location. Every read and write locks this dictionary itself, and
        /// methods that enumerate it hold the lock for the whole loop.
        /// </summary>
        readonly Dictionary<ServerLocation, AssignerRemoteServerInfo> nameToken =  
            new Dictionary<ServerLocation, AssignerRemoteServerInfo>();

        internal ActionTable(CmdLevel level)
        {
            // Must be set before CloneStub, which adds commands to this level.
            reasonCount = level;
            CloneStub();
            // Creates the expiry queue that ToggleDirectory writes to, so it must exist before any
            // expired handle is enqueued.
            InsertControl();
        }

        /// <summary>
        /// Static, so one trace source at Information level is shared by every table instance.
        /// </summary>
        static readonly SeverityTraceSource activeKeywords =
         new SeverityTraceSource("AssignerClientManager", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Returns the info registered for the location, or null when there is none, taking the
        /// lock only for the single lookup.
        /// </summary>
        AssignerRemoteServerInfo SortVector(ServerLocation nameToken)
        {
            AssignerRemoteServerInfo returnToken;
            lock (this.nameToken) this.nameToken.TryGetValue(nameToken, out returnToken);
            return returnToken;
        }

        /// <summary>
        /// Registers a client under the location it reports. The first registration for a location
        /// wins; a later one is logged as an error and its new info is dropped.
        /// </summary>
        internal void DisposeGroup(AssignerClient client)
        {
            // Built before taking the lock so the lock covers only the check and the insert.
            AssignerRemoteServerInfo info = new AssignerRemoteServerInfo(client, activeKeywords, reasonCount);
            lock (this.nameToken)
                if (!this.nameToken.ContainsKey(client.ServerLocationFromClient))
                    this.nameToken.Add(client.ServerLocationFromClient, info);
                else
                    ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0,
                        "Assigner: Attempt to register client for remote service for location {0} but it is already registered",
                        client.ServerLocationFromClient);
        }

        /// <summary>
        /// Returns the client of the registered info, or null when the location has no entry.
        /// </summary>
        internal AssignerClient QuoteActivity(ServerLocation nameToken)
        {
            return this.SortVector(nameToken)?.DisconnectFunction;
        }

        /// <summary>
        /// Asks the location's info to remake its remote assignments through ViewActivator; an
        /// unknown location only logs.
        /// </summary>
        internal void DisposeStream(ServerLocation nameToken)
        {
            ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Information, 0,
                "Remake remote assignments for location {0}", nameToken);
            AssignerRemoteServerInfo info = this.SortVector(nameToken);
            if (info != null)
                info.ViewActivator();
            else
                ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0,
                    "RemakeRemoteAssignmentsForLocation: could not find server information for location {0}", nameToken);
        }

        /// <summary>
        /// Waits until each registered client, except those whose locations are in the optional
        /// exclusion list, reports ConnectedAndSubscribed, and returns the locations still not
        /// ready when the wait ends. The parameter named reasonCount shadows the field. An empty
        /// table, or one whose clients are all excluded, returns an empty list at once, and a
        /// timeout of 0 still makes one pass.
        /// </summary>
        internal List<ServerLocation> BatchBuildEmulator(
            int millisecondsTimeout = -1,
            List<ServerLocation> reasonCount = null)
        {
            int start = Environment.TickCount;

            List<AssignerRemoteServerInfo> registered;
            // Snapshot copied under the lock, so the polling below runs without holding it and can
            // shrink the list freely.
            lock (this.nameToken) registered = new List<AssignerRemoteServerInfo>(this.nameToken.Values);
           
            if (reasonCount != null)
                registered.RemoveAll(token => reasonCount.Contains(token.DisconnectFunction.ServerLocationFromClient));

            while (registered.Count > 0)
            {
                bool removedsomeone = false;
                // Each pass removes at most one ready client.
                foreach (var t in registered)
                {
                    if (t.DisconnectFunction.ConnectedAndSubscribed())
                    {
                        registered.Remove(t);
                        removedsomeone = true;

                        ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Information, 0,
                            "Waited {0} for {1} client {2} to connect and subscribe",    
                            Environment.TickCount - start, 
                            t.DisconnectFunction.ServerLocationFromClient,
                            t.DisconnectFunction.Name);
                        // Leaving the foreach right after Remove is required, since continuing to
                        // enumerate a List changed during foreach throws
                        // InvalidOperationException; the outer loop then starts a fresh pass.
                        break;
                    }
                }
                // A timeout of -1 waits with no limit. The ticks elapsed since start are compared
                // with the timeout, so start 1000 and timeout 500 stop the wait once the tick
                // count passes 1500, also across the tick count's wrap.
                if (millisecondsTimeout != -1 && unchecked(Environment.TickCount - start) > millisecondsTimeout)
                {
                    ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Information, 0,
                        "Timed out waiting for clients [" +
                            registered.AsString(false, false, " ")  +
                            "] to connect and subscribe");
                    break;
                }
                // Shutdown ends the wait early, and the clients still pending are returned as not
                // ready.
                if (LifetimeManagement.ApplicationHasBegunShuttingDown)
                    break;
                // Sleeps 100 ms only after a pass that found nobody ready, so several ready
                // clients are removed in quick successive passes.
                if (!removedsomeone)
                    Thread.Sleep(100);
            }
            // Empty when every non-excluded client became ready.
            return registered.Select(info => info.DisconnectFunction.ServerLocationFromClient).ToList();
        }

        /// <summary>
        /// Waits up to _maxSeconds through EditProject for the location's client functions to
        /// connect, then logs the elapsed ticks and the result; returns false for an unknown
        /// location.
        /// </summary>
        internal bool DeployCommand(ServerLocation nameToken, int _maxSeconds)
        {
            bool connected = false;
            int start = Environment.TickCount;

            AssignerRemoteServerInfo info = this.SortVector(nameToken);
            if (info != null)
            {
                connected = info.EditProject(_maxSeconds);

                ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Information, 0,
                        "Waited {0} for {1} client {2} to connect functions success {3}", 
                        Environment.TickCount - start, 
                        info.DisconnectFunction.ServerLocationFromClient,
                        info.DisconnectFunction.Name,
                        connected);

            }
            else
                ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0,
                    "WaitForClientsFunctionsToConnect: No client for location {0}.", nameToken);

            return connected;
        }

        /// <summary>
        /// Same wait as DeployCommand but without any logging, also for an unknown location, which
        /// just yields false.
        /// </summary>
        internal bool ReplacePage(ServerLocation nameToken, int _maxSeconds)
        {
            bool connected = false;
            AssignerRemoteServerInfo info = this.SortVector(nameToken);
            if (info != null)
                connected = info.EditProject(_maxSeconds);
            return connected;
        }

        /// <summary>
        /// Recreates the location's proxy state through CloseReference and, only when that
        /// succeeds, remakes remote assignments; returns false on failure or for an unknown
        /// location, each case logged.
        /// </summary>
        internal bool UpdateStub(ServerLocation nameToken)
        {
            bool _ok = false;

            AssignerRemoteServerInfo info = this.SortVector(nameToken);
            if (info != null)
            {
                int recreatedCount;
                _ok = info.CloseReference(true, true, true, out recreatedCount);
                if (_ok)
                    info.ViewActivator();
                else
                    ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0,
                        "ReassignToService: failed to recreate proxy controls and remake remote assignments for location {0}.",
                        nameToken);
            }
            else
                ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0,
                    "ReassignToService: could not find server information for location {0}", nameToken);
            return _ok;
        }

        /// <summary>
        /// Forwards to ReplaceResource on the location's info; an unknown location is ignored
        /// without a log.
        /// </summary>
        internal void InsertEmulator(ServerLocation nameToken, bool resubscribe)
        {
            this.SortVector(nameToken)?.ReplaceResource(true, resubscribe);
        }

        /// <summary>
        /// Delivers the message to one proxy function. Lookup failures are logged in EditSymbol,
        /// and any exception here is logged and not passed on.
        /// </summary>
        internal void CopyCondition(ServerLocation nameToken, int proxyServiceFunctionId, MsgEventArgs mea)
        {
            try
            {
                this.EditSymbol(nameToken, proxyServiceFunctionId)?.SendMessage(mea);
            }
            catch (Exception e)
            {
                ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0, "InjectProxyDisplayMessage failed with {0}", e);
            }
        }

        /// <summary>
        /// Same as CopyCondition but calls AllSendMessage on the function.
        /// </summary>
        internal void IncreaseProject(ServerLocation nameToken, int proxyServiceFunctionId, MsgEventArgs mea)
        {
            try
            {
                this.EditSymbol(nameToken, proxyServiceFunctionId)?.AllSendMessage(mea);
            }
            catch (Exception e)
            {
                ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0, "InjectProxyAllDisplayMessage failed with {0}", e);
            }
        }


        /// <summary>
        /// Hands an expired function and control handle pair to the location's info for removal.
        /// </summary>
        void ListMemory(ServerLocation nameToken, int proxyFunctionHandle, int proxyControlHandle)
        {
            AssignerRemoteServerInfo info = this.SortVector(nameToken);
            if (info != null)
                info.RemoveResource(proxyFunctionHandle, proxyControlHandle);
            else
                ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0,
                    "ExpireProxyFunctionReceivedFromServer cannot find server at location {0}", nameToken);
        }

        /// <summary>
        /// Handler given to the expiry queue. Only ReturnExpiredFunctionHandleBatchElem items cause
        /// a removal; all others are just freed.
        /// </summary>
        void ExitPackage(ProxyPrepareDisplayData data)
        {
            try
            {
                try
                {
                    if (data.Elem is ReturnExpiredFunctionHandleBatchElem elem)
                        this.ListMemory(data.ClientsIdeaOfServerLocation, elem.FunctionHandle, elem.ControlHandle);
                }
                finally
                {
                    // Runs for every item, whatever its element type and even when removal throws,
                    // so each dequeued item is freed once.
                    data.Free();
                }
            }
            catch (Exception e)
            {
                ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0,
                    "ProxyFunctionExpireAction: Error handling proxy function expiry {0}", e);
                // Exceptions from removal or from Free are swallowed after logging unless the
                // process is set to terminate on unhandled exceptions.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        /// <summary>
        /// Queue of expiry data created by InsertControl; ToggleDirectory adds to it and
        /// ExitPackage is its handler.
        /// </summary>
        PcDataQueue<ProxyPrepareDisplayData> syncObjectLength;
        void InsertControl()
        {
            syncObjectLength = new PcDataQueue<ProxyPrepareDisplayData>(
                    "Assigner Handle Proxy Function Expiry", activeKeywords, this.ExitPackage, ThreadPriority.Lowest);
        }

        /// <summary>
        /// Starts the function lookup on a thread-pool task and returns at once; the caller never
        /// sees its result or exceptions, which are only logged.
        /// </summary>
        internal void FormatStream(ServerLocation nameToken, FunctionId connectionHandle)
        {
            Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("InformNewRemoteFunctionAdded");

                    this.ExtractControl(nameToken, connectionHandle);
                }
                catch (Exception e)
                {
                    ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0, "InformNewRemoteFunctionAdded: {0}", e);
                }
                finally
                {
                    // Cleared in finally so a pooled thread does not keep the debug name after the
                    // task, even when ExtractControl throws.
                    ThreadManager.ClearDebugName();
                }
            });
        }

        /// <summary>
        /// Passes the new function id to the location's info through ExitGroup; an unknown location
        /// only logs.
        /// </summary>
        void ExtractControl(ServerLocation nameToken, FunctionId connectionHandle)
        {
            AssignerRemoteServerInfo info = this.SortVector(nameToken);
            if (info != null)
                info.ExitGroup(connectionHandle);
            else
                ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0,
                    "FindProxyFunction cannot find server at location {0}", nameToken);
        }

        /// <summary>
        /// Routes a value event to a proxy function: when AllocateSolution returns false it goes to
        /// SendToDisplays, otherwise to CheckPlugin. A missing function does nothing beyond
        /// EditSymbol's log.
        /// </summary>
        internal void ConnectPath(ServerLocation nameToken, int proxyServiceFunctionId, ValueEventArgs vea)
        {
            try
            {
                ProxyAssignerFunction f = this.EditSymbol(nameToken, proxyServiceFunctionId);
                if (f is object)
                {
                    if (!f.AllocateSolution())
                       f.SendToDisplays(vea);
                    else
                        f.CheckPlugin(vea);
                }
            }
            catch (Exception e)
            {
                ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0, "InjectProxyDisplay failed with {0}", e);
            }
        }

        /// <summary>
        /// Like ConnectPath but for prepare events; on the PublishControl branch FindDialog is set
        /// to forUserContext first, so the publish sees the caller's user context.
        /// </summary>
        internal void SearchVector(ServerLocation nameToken, int proxyServiceFunctionId, int forUserContext, PrepareEventArgs pea)
        {
            try
            {
                ProxyAssignerFunction f = this.EditSymbol(nameToken, proxyServiceFunctionId);
                if (f is object)
                {
                    if (!f.AllocateSolution())
                    {
                        f.FindDialog = forUserContext;
                        f.PublishControl(pea, true);
                    }
                    else
                        f.CheckPlugin(pea);
                }
            }
            catch (Exception e)
            {
                ((TraceSource)ActionTable.activeKeywords).TraceEvent(TraceEventType.Error, 0, "InjectProxyPrepareAndControlInfo failed with {0}", e);
            }
        }

        /// <summary>
        /// Finds the proxy function by id within the location's info; returns null for an unknown
        /// location, which is logged, and otherwise whatever ExtractSolution returns for the id.
        /// </summary>
        private ProxyAssignerFunction EditSymbol(ServerLocation nameToken, int proxyServiceFunctionId)
        {
            ProxyAssignerFunction f = null;
            AssignerRemoteServerInfo info = this.SortVector(nameToken);

            if (info != null)
                f = info.ExtractSolution(proxyServiceFunctionId);
            else
                ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0,
                    "FindProxyFunction cannot find server at location {0}", nameToken);
            return f;
        }

        /// <summary>
        /// Calls ToggleDirectory on every registered info while holding the lock, so these calls
        /// must not register clients on the same thread, because adding to the dictionary during
        /// its enumeration throws.
        /// </summary>
        internal void DeploySymbol()
        {
            lock (nameToken)
                foreach (var kvp in nameToken)
                    kvp.Value.ToggleDirectory();
        }

        /// <summary>
        /// Calls AddTemplate on every registered info under the lock, with the same limits as
        /// DeploySymbol.
        /// </summary>
        internal void DetachAction()
        {
            lock (nameToken)
                foreach (var kvp in nameToken)
                    kvp.Value.AddTemplate();
        }

        /// <summary>
        /// Logs the requested assignment at Verbose level, then asks the location's info to assign
        /// the function to the control through ReplaceVector.
        /// </summary>
        internal void DisconnectFunction(ServerLocation nameToken, ControlId control, FunctionId functionId,
            AssignerFunctionLocation functionLocation)
        {
            ((TraceSource)ActionTable.activeKeywords).TraceEvent(TraceEventType.Verbose, 0, "Ask server {0} for remote assignment:", nameToken);
            ((TraceSource)ActionTable.activeKeywords).TraceEvent(TraceEventType.Verbose, 0, "    Control  [{0}]", control);
            ((TraceSource)ActionTable.activeKeywords).TraceEvent(TraceEventType.Verbose, 0, "    Function [{0} {1}]", functionId, functionLocation);

            AssignerRemoteServerInfo info = this.SortVector(nameToken);
            if (info != null)
                info.ReplaceVector(control, functionId, functionLocation);
            else
                ((TraceSource)ActionTable.activeKeywords).TraceEvent(TraceEventType.Error, 0,
                    "MakeRemoteAssignment: Failed to find server at location {0} assigning [{1} {2}] -> [{3}]",
                    nameToken, functionId, functionLocation, control);
        }

        /// <summary>
        /// Finds a function by id through the location's info and returns null when the location is
        /// unknown; functionLocation appears only in that error log.
        /// </summary>
        internal AssignableFunction CheckEmulator(
                FunctionId connectionHandle,
                AssignerFunctionLocation functionLocation,
                ServerLocation nameToken)
        {
            AssignableFunction result = null;

            AssignerRemoteServerInfo info = this.SortVector(nameToken);
            if (info != null)
                result = info.CloneStub(connectionHandle);
            else
                ((TraceSource)activeKeywords).TraceEvent(TraceEventType.Error, 0,
                    "FindFunction: no connection to server at location {0} when finding function [{1} {2}]",
                    nameToken, connectionHandle, functionLocation);

            return result;
        }

        /// <summary>
        /// Only enqueues; the expiry is handled later, when the queue passes the item to
        /// ExitPackage.
        /// </summary>
        internal void ToggleDirectory(ProxyPrepareDisplayData data)
        {
            syncObjectLength.Enqueue(data);
        }

        /// <summary>
        /// Number of registered locations, read under the lock.
        /// </summary>
        internal int AddTemplate()
        {
            lock (nameToken)
                return nameToken.Count;
        }

        /// <summary>
        /// Adds a CLients sub-level holding a List command, and an LPfuncs command that resolves
        /// locations through ExtractSolution, both under the level passed to the constructor.
        /// </summary>
        private void CloneStub()
        {
            CmdLevel clients;
            reasonCount.AddCmd(clients = new CmdLevel("CLients", "Client diagnostics."));
            reasonCount.AddCmd(new ListProxyFunctionsCommand("LPfuncs", "[options] List PROXY functions (case sensitive). Help for options", ExtractSolution, null).Cmd);
            clients.AddCmd(new Cmd("List", "List all the clients we have.", this.ReplaceResource));
        }

        /// <summary>
        /// Prints every registered location to the console; ExtractSolution calls it when a
        /// requested location is missing.
        /// </summary>
        void ReplaceVector()
        {
            lock (nameToken)
            {
                foreach (var l in nameToken.Keys)
                    Console.WriteLine(l);
            }
        }

        /// <summary>
        /// Location resolver for the LPfuncs command. A null array yields a copy of the whole table
        /// taken under the lock. Otherwise each location is looked up separately, so the table may
        /// change between lookups, and a repeated location in the array makes ToDictionary throw
        /// ArgumentException. If any location is unregistered, for example locs {A, B} with only A
        /// registered, B is printed, the registered locations are listed and null is returned.
        /// </summary>
        Dictionary<ServerLocation, AssignerRemoteServerInfo> ExtractSolution(ServerLocation[] locs)
        {
            if (locs == null)
                lock (this.nameToken)
                    return new Dictionary<ServerLocation, AssignerRemoteServerInfo>(this.nameToken);
            else
            {
                // Unregistered locations map to null values here, which the next line collects.
                var res = locs.ToDictionary(l => l, this.SortVector);
                var unfoundLocations = res.Where(kvp => kvp.Value == null).ToArray();
                if (unfoundLocations.Length > 0)
                {
                    Console.WriteLine("No servers registered for location(s) {0} only the following locations are registered:",
                        unfoundLocations.AsString(false, true, " "));
                    this.ReplaceVector();
                    return null;
                }
                return res;
            }
        }

        /// <summary>
        /// Backs the CLients List command, printing each location with its info's string form under
        /// the lock.
        /// </summary>
        void ReplaceResource()
        {
            Console.WriteLine("Our clients which allow us to connect to remote servers:");
            lock (this.nameToken)
            {
                foreach (ServerLocation l in this.nameToken.Keys)
                    Console.WriteLine("  Client for location {0}: {1}", l, this.nameToken[l]);
            }
        }

    }

}
