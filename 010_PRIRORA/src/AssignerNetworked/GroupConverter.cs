/*
 * Keeps one remote-server record per server location, each built around an AssignerClient, and
 * routes per-location requests to the matching record. Most operations look up the record with
 * FindServerInfo, delegate to it, and trace an error when the location is unknown; proxy-function
 * operations then resolve a function handle through that record. Expiry batch data is handed to a
 * queue whose handler detaches the control from the matching record. The constructor registers
 * diagnostic commands and creates that queue, so both exist before any client is registered.
 * UncheckAssembly polls registered clients until each reports connected and subscribed, a timeout
 * passes or shutdown begins.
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
    internal class GroupConverter
    {
        /// <summary>
        /// Command level that the diagnostic commands are added under; it is also passed to every
        /// server record created at registration.
        /// </summary>
        private readonly CmdLevel parentLevel;

        /// <summary>
        /// Every member that reads or writes this map locks on the map itself. Registration refuses
        /// duplicates, so there is at most one record per location.
        /// </summary>
        private readonly Dictionary<ServerLocation, AssignerRemoteServerInfo> servers = new Dictionary<ServerLocation, AssignerRemoteServerInfo>();

        internal GroupConverter(CmdLevel parentLevel)
        {
            this.parentLevel = parentLevel;
            AddCommands();
            CreateExpiryQueue();
        }

        /// <summary>
        /// A single static trace source shared by all instances, every server record and the expiry
        /// queue.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AssignerClientManager", SourceLevels.Warning);

        /// <summary>
        /// Returns null when the location is not registered, and every caller checks for that. The
        /// lock covers only the lookup, so the returned record is used outside the lock.
        /// </summary>
        private AssignerRemoteServerInfo FindServerInfo(ServerLocation location)
        {
            AssignerRemoteServerInfo assignerRemoteServerInfo;
            lock (servers)
            {
                servers.TryGetValue(location, out assignerRemoteServerInfo);
            }
            return assignerRemoteServerInfo;
        }

        /// <summary>
        /// Registers the client under its own ServerLocationFromClient. The record is built before
        /// the lock is taken, so on a duplicate location the new record is dropped, the existing
        /// one stays, and an error is traced.
        /// </summary>
        internal void DisposeFunction(AssignerClient client)
        {
            var assignerRemoteServerInfo = new AssignerRemoteServerInfo(client, traceSource, parentLevel);
            lock (servers)
            {
                if (!servers.ContainsKey(client.ServerLocationFromClient))
                    servers.Add(client.ServerLocationFromClient, assignerRemoteServerInfo);
                else
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "Assigner: Attempt to register client for remote service for location {0} but it is already registered", client.ServerLocationFromClient);
            }
        }

        /// <summary>
        /// Returns null for an unknown location without tracing anything, unlike most other lookups
        /// here.
        /// </summary>
        internal AssignerClient ConnectNode(ServerLocation location)
        {
            return FindServerInfo(location)?.ChangeBuilder;
        }

        internal void ChangeCommand(ServerLocation location)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0,
                "Remake remote assignments for location {0}", location);
            var assignerRemoteServerInfo = FindServerInfo(location);
            if (assignerRemoteServerInfo != null)
                assignerRemoteServerInfo.SelectMemory();
            else
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "RemakeRemoteAssignmentsForLocation: could not find server information for location {0}", location);
        }

        /// <summary>
        /// Timeout is in milliseconds, measured with Environment.TickCount, and -1 means wait with
        /// no limit. Returns the locations whose clients never became ready, so an empty list means
        /// all of them connected. The records are copied under the lock so that waiting never holds
        /// it, and clients registered after the copy is taken are not waited for.
        /// </summary>
        internal List<ServerLocation> UncheckAssembly(int timeout = -1, List<ServerLocation> excludedLocations = null)
        {
            var t = Environment.TickCount;
            List<AssignerRemoteServerInfo> list;
            lock (servers)
            {
                list = new List<AssignerRemoteServerInfo>(servers.Values);
            }
            if (excludedLocations != null)
                list.RemoveAll(o => excludedLocations.Contains(o.ChangeBuilder.ServerLocationFromClient));
            while (list.Count > 0)
            {
                var connectedAndRemoteContext = false;
                // Each pass removes at most one ready client.
                foreach (var item in list)
                    if (item.ChangeBuilder.ConnectedAndSubscribed())
                    {
                        list.Remove(item);
                        connectedAndRemoteContext = true;
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                            "Waited {0} for {1} client {2} to connect and subscribe",
                            Environment.TickCount - t, item.ChangeBuilder.ServerLocationFromClient, item.ChangeBuilder.Name);
                        // The break is required: removing from the list and then continuing the
                        // foreach would throw InvalidOperationException on the next step.
                        break;
                    }
                // Checked after each pass. Example: started at tick 1000 with timeout 5000, a pass
                // ending at tick 6101 gives 5101 > 5000 and stops the wait; a timeout of 0 still
                // allows one pass, a 100 ms sleep and another pass.
                if (timeout != -1 && Environment.TickCount - t > timeout)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "Timed out waiting for clients [" + list.AsString(false, false, " ") + "] to connect and subscribe");
                    break;
                }
                if (LifetimeManagement.ApplicationHasBegunShuttingDown)
                    break;

                // The thread sleeps only when a pass found nothing ready, so several ready clients
                // are removed on back-to-back passes with no delay.
                if (!connectedAndRemoteContext)
                    Thread.Sleep(100);
            }

            return list.Select(o => o.ChangeBuilder.ServerLocationFromClient).ToList();
        }

        /// <summary>
        /// Same wait as ConnectPane, but it traces the elapsed time and the result, and traces an
        /// error for an unknown location. Returns false in that case.
        /// </summary>
        internal bool IncreaseSolution(ServerLocation location, int timeout)
        {
            var success = false;
            var t = Environment.TickCount;
            var assignerRemoteServerInfo = FindServerInfo(location);
            if (assignerRemoteServerInfo != null)
            {
                success = assignerRemoteServerInfo.CloneForm(timeout);
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "Waited {0} for {1} client {2} to connect functions success {3}",
                    Environment.TickCount - t, assignerRemoteServerInfo.ChangeBuilder.ServerLocationFromClient,
                    assignerRemoteServerInfo.ChangeBuilder.Name, success);
            }
            else
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "WaitForClientsFunctionsToConnect: No client for location {0}.", location);
            return success;
        }

        /// <summary>
        /// Silent form of IncreaseSolution: returns false for an unknown location without tracing.
        /// </summary>
        internal bool ConnectPane(ServerLocation location, int timeout)
        {
            var success = false;
            var assignerRemoteServerInfo = FindServerInfo(location);
            if (assignerRemoteServerInfo != null)
                success = assignerRemoteServerInfo.CloneForm(timeout);
            return success;
        }

        /// <summary>
        /// SelectMemory is called only after CopyConfig succeeds, and CopyConfig's result is what
        /// is returned. Its out value is discarded.
        /// </summary>
        internal bool ProcessDrive(ServerLocation location)
        {
            var success = false;
            var assignerRemoteServerInfo = FindServerInfo(location);
            if (assignerRemoteServerInfo != null)
            {
                success = assignerRemoteServerInfo.CopyConfig(true, true, out _);
                if (success)
                    assignerRemoteServerInfo.SelectMemory();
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

        /// <summary>
        /// Does nothing if the location is not registered.
        /// </summary>
        internal void ReduceAction(ServerLocation location)
        {
            FindServerInfo(location)?.DisconnectContext(true);
        }

        /// <summary>
        /// Any exception from the lookup or the send is caught and traced, so it never reaches the
        /// caller. A handle that resolves to no function is skipped without a trace.
        /// </summary>
        internal void UnregisterXmlFile(ServerLocation location, int functionHandle, MsgEventArgs args)
        {
            try
            {
                FindProxyFunction(location, functionHandle)?.SendMessage(args);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "InjectProxyDisplayMessage failed with {0}", e);
            }
        }

        /// <summary>
        /// Same pattern as UnregisterXmlFile, but it forwards through AllSendMessage.
        /// </summary>
        internal void IncreaseDeployment(ServerLocation location, int functionHandle, MsgEventArgs args)
        {
            try
            {
                FindProxyFunction(location, functionHandle)?.AllSendMessage(args);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "InjectProxyAllDisplayMessage failed with {0}", e);
            }
        }

        /// <summary>
        /// Called from the expiry queue handler, not directly by callers.
        /// </summary>
        private void ExpireProxyFunction(ServerLocation location, int functionHandle, int controlHandle)
        {
            var assignerRemoteServerInfo = FindServerInfo(location);

            if (assignerRemoteServerInfo != null)
                assignerRemoteServerInfo.DetachControl(functionHandle, controlHandle);
            else
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "ExpireProxyFunctionReceivedFromServer cannot find server at location {0}", location);
        }

        /// <summary>
        /// Assigned by CreateExpiryQueue in the constructor, so it is set before IncreaseProject
        /// can enqueue anything.
        /// </summary>
        private PcDataQueue<ProxyPrepareDisplayData> expiryQueue;

        /// <summary>
        /// Only ReturnExpiredFunctionHandleBatchElem elements lead to a detach. Elements of any
        /// other type are just freed.
        /// </summary>
        private void ProxyFunctionExpireAction(ProxyPrepareDisplayData data)
        {
            try
            {
                if (data.Elem is ReturnExpiredFunctionHandleBatchElem expireProxyFunction)
                    ExpireProxyFunction(data.ClientsIdeaOfServerLocation, expireProxyFunction.FunctionHandle,
                        expireProxyFunction.ControlHandle);
                data.Free();
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "ProxyFunctionExpireAction: Error handling proxy function expiry {0}", ex);
                // The exception is rethrown only when the process is set to terminate on unhandled
                // exceptions. Otherwise it is only traced.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        /// <summary>
        /// ProxyFunctionExpireAction is the handler given each queued item.
        /// </summary>
        private void CreateExpiryQueue()
        {
            expiryQueue = new PcDataQueue<ProxyPrepareDisplayData>("Assigner Handle Proxy Function Expiry", traceSource,
                ProxyFunctionExpireAction, ThreadPriority.Lowest);
        }

        /// <summary>
        /// Fire-and-forget: the method returns before the function is added, and exceptions are
        /// traced inside the task so none are left on it. The debug name is cleared in finally so
        /// that it does not stay on a reused pool thread.
        /// </summary>
        internal void NavigateDomain(ServerLocation location, FunctionId functionId)
        {
            Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("InformNewRemoteFunctionAdded");
                    AddRemoteFunction(location, functionId);
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "InformNewRemoteFunctionAdded: {0}", e);
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }

        /// <summary>
        /// Runs on the task started by NavigateDomain.
        /// </summary>
        private void AddRemoteFunction(ServerLocation location, FunctionId functionId)
        {
            var assignerRemoteServerInfo = FindServerInfo(location);
            if (assignerRemoteServerInfo != null)
                assignerRemoteServerInfo.ListMemory(functionId);
            else
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "FindProxyFunction cannot find server at location {0}", location);
        }

        /// <summary>
        /// When CleanDialog returns false the arguments go to the displays; otherwise they go to
        /// RemovePackage instead.
        /// </summary>
        internal void BatchBuildComponent(ServerLocation location, int functionHandle, ValueEventArgs args)
        {
            try
            {
                var proxyFunction = FindProxyFunction(location, functionHandle);
                if (proxyFunction != null)
                    if (!proxyFunction.CleanDialog())
                        proxyFunction.SendToDisplays(args);
                    else
                        proxyFunction.RemovePackage(args);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "InjectProxyDisplay failed with {0}", e);
            }
        }

        /// <summary>
        /// ShowVector is set before CloneDomain, so CloneDomain runs with this control handle
        /// already in place.
        /// </summary>
        internal void JoinEditor(ServerLocation location, int functionHandle, int controlHandle,
            PrepareEventArgs args)
        {
            try
            {
                var proxyAssignerFunction = FindProxyFunction(location, functionHandle);
                if (proxyAssignerFunction != null)
                    if (!proxyAssignerFunction.CleanDialog())
                    {
                        proxyAssignerFunction.ShowVector = controlHandle;
                        proxyAssignerFunction.CloneDomain(args, true);
                    }
                    else
                        proxyAssignerFunction.RemovePackage(args);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "InjectProxyPrepareAndControlInfo failed with {0}", e);
            }
        }

        /// <summary>
        /// Yields null either for an unknown location, which is traced here, or when
        /// DisableActivator returns no function for the handle, which is not traced here.
        /// </summary>
        private ProxyAssignerFunction FindProxyFunction(ServerLocation location, int functionHandle)
        {
            ProxyAssignerFunction proxyFunction = null;

            var assignerRemoteServerInfo = FindServerInfo(location);
            if (assignerRemoteServerInfo != null)
                proxyFunction = assignerRemoteServerInfo.DisableActivator(functionHandle);
            else
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "FindProxyFunction cannot find server at location {0}", location);

            return proxyFunction;
        }

        /// <summary>
        /// The lock is held while every record is called, so registration and lookups wait until
        /// all records are done.
        /// </summary>
        internal void ChangeBuilder()
        {
            lock (servers)
            {
                foreach (var kvp in servers)
                    kvp.Value.UncheckSelection();
            }
        }

        /// <summary>
        /// Same locking pattern as ChangeBuilder, but each record gets SortPackage.
        /// </summary>
        internal void FindDockingPane()
        {
            lock (servers)
            {
                foreach (var kvp in servers)
                    kvp.Value.SortPackage();
            }
        }

        /// <summary>
        /// Traces the request over three lines, then delegates to the record for that location.
        /// </summary>
        internal void UncheckSelection(ServerLocation location, ControlId controlId,
            FunctionId functionId, AssignerFunctionLocation functionLocation)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0,
                "Ask server {0} for remote assignment:", location);
            traceSource.TraceEvent(TraceEventType.Information,
                0, "    Control  [{0}]", controlId);
            traceSource.TraceEvent(TraceEventType.Information,
                0, "    Function [{0} {1}]", functionId, functionLocation);

            var assignerRemoteServerInfo = FindServerInfo(location);
            if (assignerRemoteServerInfo != null)
                assignerRemoteServerInfo.RemoveProcess(controlId, functionId, functionLocation);
            else
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "MakeRemoteAssignment: Failed to find server at location {0} assigning [{1} {2}] -> [{3}]",
                    location, functionId, functionLocation, controlId);
        }

        /// <summary>
        /// functionLocation is used only in the error trace; the lookup uses functionId alone.
        /// </summary>
        internal AssignableFunction SortPackage(FunctionId functionId, AssignerFunctionLocation functionLocation,
            ServerLocation location)
        {
            AssignableFunction af = null;
            var assignerRemoteServerInfo = FindServerInfo(location);
            if (assignerRemoteServerInfo != null)
                af = assignerRemoteServerInfo.IncreaseProject(functionId);
            else
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "FindFunction: no connection to server at location {0} when finding function [{1} {2}]",
                    location, functionId, functionLocation);
            return af;
        }

        /// <summary>
        /// Enqueues only; the expiry is handled later by ProxyFunctionExpireAction.
        /// </summary>
        internal void IncreaseProject(ProxyPrepareDisplayData data)
        {
            expiryQueue.Enqueue(data);
        }

        /// <summary>
        /// Returns the number of registered locations, read under the lock.
        /// </summary>
        internal int RemoveProcess()
        {
            lock (servers)
            {
                return servers.Count;
            }
        }

        /// <summary>
        /// Adds a "CLients" sub-level with a List command and adds LPfuncs directly to the parent
        /// level. LPfuncs resolves its servers through GetServers.
        /// </summary>
        private void AddCommands()
        {
            CmdLevel clientsLevel;
            parentLevel.AddCmd(clientsLevel = new CmdLevel("CLients", "Client diagnostics."));
            parentLevel.AddCmd(new ListProxyFunctionsCommand("LPfuncs",
                "[options] List PROXY functions (case sensitive). Help for options", GetServers, null).Cmd);
            clientsLevel.AddCmd(new Cmd("List", "List all the clients we have.", ListClients));
        }

        private void ListRegisteredLocations()
        {
            lock (servers)
            {
                foreach (var location in servers.Keys)
                    Console.WriteLine(location);
            }
        }

        /// <summary>
        /// With null locations it returns a copy of all registered records, taken under the lock.
        /// Otherwise it returns the lookup only if every location is registered. Example: for [A,
        /// B] with only A registered, it prints B, lists the registered locations and returns null.
        /// </summary>
        private Dictionary<ServerLocation, AssignerRemoteServerInfo> GetServers(ServerLocation[] locations)
        {
            if (locations == null)
            {
                Dictionary<ServerLocation, AssignerRemoteServerInfo> d;
                lock (servers)
                {
                    d = new Dictionary<ServerLocation, AssignerRemoteServerInfo>(servers);
                }
                return d;
            }

            // ToDictionary throws ArgumentException if the same location is passed twice.
            var found = locations.ToDictionary(l => l, FindServerInfo);
            // Keeps only the requested locations that have no record.
            var results = found.Where(kvp => kvp.Value == null).ToArray();
            if (results.Length == 0)
                return found;
            Console.WriteLine(
                "No servers registered for location(s) {0} only the following locations are registered:",
                results.AsString(false, true, " "));
            ListRegisteredLocations();
            return null;
        }

        /// <summary>
        /// The lock is held while writing to the console, so registration waits until the listing
        /// is done.
        /// </summary>
        private void ListClients()
        {
            Console.WriteLine("Our clients which allow us to connect to remote servers:");
            lock (servers)
            {
                foreach (var key in servers.Keys)
                    Console.WriteLine("  Client for location {0}: {1}", key, servers[key]);
            }
        }
    }
}
