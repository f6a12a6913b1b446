/*
 * Keeps a map from server location to the AssignerRemoteServerInfo built for each AssignerClient
 * registered through GenerateAssembly, and routes each location-keyed request to that entry:
 * remaking assignments, waiting for connection, injecting display messages, finding functions and
 * expiring proxy functions. When no entry exists for a location, the request is logged as an error
 * and yields null, false or nothing. Expiry notices arrive through SearchBookmark and are handled
 * later, on a lowest-priority queue that expires the function on the matching entry and frees the
 * data. Every access to the map locks the dictionary itself, and callers only ever receive single
 * entries or copies.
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

namespace PRIRORA.AssignerNetworked {
internal class ToolboxOptions {
    /// <summary>
    /// Shared by every instance and passed into each AssignerRemoteServerInfo, so all entries trace
    /// to this one source.
    /// </summary>
    static readonly SeverityTraceSource AssignerService = new SeverityTraceSource("AssignerClientManager", SourceLevels.Warning);

    /// <summary>
    /// The console commands are registered before the expiry queue is created; both must be in
    /// place before the instance is handed out, since SearchBookmark enqueues onto that queue.
    /// </summary>
    internal ToolboxOptions(CmdLevel parentLevel) {
        this.parentLevel = parentLevel;
        CreateCommands();
        FetchExpiryQueue();
    }

    /// <summary>
    /// Returns null when the location is not registered. The lock covers only the lookup, so
    /// callers use the returned entry outside it.
    /// </summary>
    AssignerRemoteServerInfo GetFromDictionaryRemoteServerInfo(ServerLocation listeningLocation) {
        AssignerRemoteServerInfo ret;

        lock (this.Servers) {
            this.Servers.TryGetValue(listeningLocation, out ret);
        }

        return ret;
    }

    internal void GenerateAssembly(AssignerClient client) {
        // The entry is built before the lock and the duplicate check. A second registration for
        // the same location therefore constructs one that is logged and discarded, and the first
        // registration stays in the map.
        var value = new AssignerRemoteServerInfo(client, AssignerService, parentLevel);

        lock (this.Servers) {
            if (this.Servers.ContainsKey(client.ServerLocationFromClient)) {
                AssignerService.TraceEvent(TraceEventType.Error, 0, "Assigner: Attempt to register client for remote service for location {0} but it is already registered", client.ServerLocationFromClient);
            } else {
                this.Servers.Add(client.ServerLocationFromClient, value);
            }
        }
    }

    internal AssignerClient DisconnectPage(ServerLocation location) {
        // Returns the client stored for the location, or null when none is registered.
        return GetFromDictionaryRemoteServerInfo(location)?.AddSelection;
    }

    /// <summary>
    ///     Get rid of all the functions we remotely assigned and can't use any
    ///     longer except to remake all the assignments. This might happen if
    ///     the Model is restarted and we need to get a new set of assignments
    ///     for it. Or we are being restarted with different options.
    /// </summary>
    internal void ViewServer(ServerLocation location) {
        AssignerService.TraceEvent(TraceEventType.Information, 0, "Remake remote assignments for location {0}", location);
        // An unknown location only produces an error trace; nothing is thrown.
        var value = GetFromDictionaryRemoteServerInfo(location);

        if (value != null) {
            value.RegisterResource();
        } else {
            AssignerService.TraceEvent(TraceEventType.Error, 0, "RemakeRemoteAssignmentsForLocation: could not find server information for location {0}", location);
        }
    }

    /// <summary>
    /// Polls until every registered client, except those whose location appears in listeningBaud,
    /// reports connected and subscribed. It returns the locations still not ready, which is an
    /// empty list on success. The only return builds a list, so the result is not null. Waiting
    /// also ends on timeout or when shutdown has begun, returning whatever is left.
    /// </summary>
    internal List<ServerLocation>? ConnectDatabase(int timeoutMs = -1, List<ServerLocation>? listeningBaud = null) {
        int startTickCount = Environment.TickCount;
        List<AssignerRemoteServerInfo> remainingServers;

        lock (this.Servers) {
            // Works on a snapshot so the map is not locked during the wait; servers registered
            // after this point are not waited for.
            remainingServers = new List<AssignerRemoteServerInfo>(this.Servers.Values);
        }

        if (listeningBaud != null) {
            // Example: with clients at A, B and C and listeningBaud holding B, only A and C are
            // waited for.
            remainingServers.RemoveAll(c => listeningBaud.Contains(c.AddSelection.ServerLocationFromClient));
        }

        while (remainingServers.Count > 0) {
            bool anyRemoved = false;

            foreach (var asid in remainingServers) {
                if (asid.AddSelection.ConnectedAndSubscribed()) {
                    // Removing inside the foreach is safe only because of the break below.
                    // Continuing to enumerate the modified list would throw
                    // InvalidOperationException, so at most one client is removed per pass.
                    remainingServers.Remove(asid);
                    anyRemoved = true;

                    AssignerService.TraceEvent(TraceEventType.Information, 0, "Waited {0} for {1} client {2} to connect and subscribe", Environment.TickCount - startTickCount, asid.AddSelection.ServerLocationFromClient, asid.AddSelection.Name);

                    break;
                }
            }

            // A timeoutMs of -1 waits with no time limit. TickCount wraps roughly every 24.9 days,
            // so the elapsed time is taken as a difference, which stays correct across the wrap.
            if (timeoutMs != -1 && unchecked(Environment.TickCount - startTickCount) > timeoutMs) {
                AssignerService.TraceEvent(TraceEventType.Information, 0, "Timed out waiting for clients [" + remainingServers.AsString(false, false, " ") + "] to connect and subscribe");

                break;
            }

            if (LifetimeManagement.ApplicationHasBegunShuttingDown) {
                break;
            }

            // The thread sleeps only after a pass that found no ready client, so several ready
            // clients are drained on back-to-back passes without a delay. Otherwise it waits 100
            // ms between checks.
            if (!anyRemoved) {
                Thread.Sleep(100);
            }
        }

        // Maps the remaining entries back to their client locations for the caller.
        return remainingServers.Select(c => c.AddSelection.ServerLocationFromClient).ToList();
    }

    /// <summary>
    /// Returns the result of LoadQueue for the location's entry, or false when the location is
    /// unknown. The elapsed ticks are traced alongside that result.
    /// </summary>
    internal bool CloseBookmark(ServerLocation location, int timeoutMs) {
        bool ret = false;
        int startTickCount = Environment.TickCount;
        var value = GetFromDictionaryRemoteServerInfo(location);

        if (value != null) {
            ret = value.LoadQueue(timeoutMs);
            AssignerService.TraceEvent(TraceEventType.Information, 0, "Waited {0} for {1} client {2} to connect functions success {3}", Environment.TickCount - startTickCount, value.AddSelection.ServerLocationFromClient, value.AddSelection.Name, ret);
        } else {
            AssignerService.TraceEvent(TraceEventType.Error, 0, "WaitForClientsFunctionsToConnect: No client for location {0}.", location);
        }

        return ret;
    }

    /// <summary>
    /// Same as CloseBookmark but without tracing: an unknown location gives false with no log
    /// entry.
    /// </summary>
    internal bool OrderTreeNode(ServerLocation location, int ms) {
        bool ret = false;
        var remote = GetFromDictionaryRemoteServerInfo(location);

        if (remote != null) {
            ret = remote.LoadQueue(ms);
        }

        return ret;
    }

    /// <summary>
    ///     Get rid of all the remote functions and recreate the proxy controls.
    ///     Presumably we are talking to an Assigner server which has just
    ///     restarted.
    /// </summary>
    internal bool AllocateEditor(ServerLocation location) {
        bool ret = false;
        var value = GetFromDictionaryRemoteServerInfo(location);

        if (value != null) {
            // RegisterResource runs only when UncheckReference succeeds; on failure the
            // assignments are not remade and false is returned.
            ret = value.UncheckReference(true, true, out _);

            if (ret) {
                value.RegisterResource();
            } else {
                AssignerService.TraceEvent(TraceEventType.Error, 0, "ReassignToService: failed to recreate proxy controls and remake remote assignments for location {0}.", location);
            }
        } else {
            AssignerService.TraceEvent(TraceEventType.Error, 0, "ReassignToService: could not find server information for location {0}", location);
        }

        return ret;
    }

    internal void LoadAssistant(ServerLocation location) {
        // Does nothing, silently, when the location is unknown.
        GetFromDictionaryRemoteServerInfo(location)?.UpdateReference(true);
    }

    internal void SelectProject(ServerLocation location, int functionHandle, MsgEventArgs message) {
        // Any exception from lookup or sending is logged and not rethrown. An unknown location or
        // handle makes FindProxyFunction return null, so no message is sent.
        try {
            FindProxyFunction(location, functionHandle)?.SendMessage(message);
        } catch (Exception exc) {
            AssignerService.TraceEvent(TraceEventType.Error, 0, "InjectProxyDisplayMessage failed with {0}", exc);
        }
    }

    internal void QuoteTreeNode(ServerLocation location, int functionHandle, MsgEventArgs message) {
        // Follows the same pattern as SelectProject, but calls AllSendMessage instead of
        // SendMessage.
        try {
            FindProxyFunction(location, functionHandle)?.AllSendMessage(message);
        } catch (Exception exc) {
            AssignerService.TraceEvent(TraceEventType.Error, 0, "InjectProxyAllDisplayMessage failed with {0}", exc);
        }
    }

    /// <summary>
    ///     Called from client for foreground in a remote citadel: The model in
    ///     the remote citadel was told to expire a proxy function -- deal. This
    ///     is an indication that function has already been removed from the
    ///     remote citadel.
    /// </summary>
    void expireProxyFunctionReceivedFromServer(ServerLocation location, int functionHandle, int controlHandle) {
        // Runs on the expiry queue's thread, through proxyFunctionExpireAction.
        var value = GetFromDictionaryRemoteServerInfo(location);

        if (value != null) {
            value.DisposeAssembly(functionHandle, controlHandle);
        } else {
            AssignerService.TraceEvent(TraceEventType.Error, 0, "ExpireProxyFunctionReceivedFromServer cannot find server at location {0}", location);
        }
    }

    /// <summary>
    /// Queue handler. Only ReturnExpiredFunctionHandleBatchElem elements trigger an expiry; any
    /// other element is just freed. Because Free sits inside the try, it is skipped when the expiry
    /// call throws.
    /// </summary>
    void proxyFunctionExpireAction(ProxyPrepareDisplayData data) {
        try {
            if (data.Elem is ReturnExpiredFunctionHandleBatchElem handle) {
                var hbe = handle;
                expireProxyFunctionReceivedFromServer(data.ClientsIdeaOfServerLocation, hbe.FunctionHandle, hbe.ControlHandle);
            }

            data.Free();
        } catch (Exception exc) {
            AssignerService.TraceEvent(TraceEventType.Error, 0, "ProxyFunctionExpireAction: Error handling proxy function expiry {0}", exc);

            // The exception is rethrown only when the process is set to terminate on unhandled
            // exceptions; otherwise it is swallowed after logging.
            if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                throw;
            }
        }
    }

    void FetchExpiryQueue() {
        // Called once, from the constructor; its handler is proxyFunctionExpireAction and it is
        // created with ThreadPriority.Lowest.
        proxyFunctionsToBeExpiredQueue = new PcDataQueue<ProxyPrepareDisplayData>("Assigner Handle Proxy Function Expiry", AssignerService, proxyFunctionExpireAction, ThreadPriority.Lowest);
    }

    internal void PublishConnection(ServerLocation location, FunctionId functionId) {
        // Fire-and-forget: the caller returns at once, and any failure is only logged. The debug
        // name is cleared in finally, so it is reset even when the notification throws.
        Task.Run(
            () => {
                try {
                    ThreadManager.AddAndSetDebugName("InformNewRemoteFunctionAdded");
                    InformNewRemoteFunctionAdded(location, functionId);
                } catch (Exception exc) {
                    AssignerService.TraceEvent(TraceEventType.Error, 0, "InformNewRemoteFunctionAdded: {0}", exc);
                } finally {
                    ThreadManager.ClearDebugName();
                }
            }
        );
    }

    void InformNewRemoteFunctionAdded(ServerLocation location, FunctionId functionId) {
        var value = GetFromDictionaryRemoteServerInfo(location);

        if (value != null) {
            value.EnableClient(functionId);
        } else {
            AssignerService.TraceEvent(TraceEventType.Error, 0, "FindProxyFunction cannot find server at location {0}", location);
        }
    }

    /// <summary>
    /// Returns null when the location is unknown, which is logged, or whatever ProcessDialog yields
    /// for the handle.
    /// </summary>
    ProxyAssignerFunction? FindProxyFunction(ServerLocation location, int proxyFunctionHandle) {
        ProxyAssignerFunction? ret = null;
        var value = GetFromDictionaryRemoteServerInfo(location);

        if (value != null) {
            ret = value.ProcessDialog(proxyFunctionHandle);
        } else {
            AssignerService.TraceEvent(TraceEventType.Error, 0, "FindProxyFunction cannot find server at location {0}", location);
        }

        return ret;
    }

    internal void AttachSolution(ServerLocation location, int controlHandle, ValueEventArgs eventArgs) {
        try {
            // The control handle is passed as the proxy handle for the lookup.
            var proxy = FindProxyFunction(location, controlHandle);

            if (proxy != null) {
                // When UpdateTreeNode is true, the event goes to UnregisterConfig; otherwise it
                // goes to the displays. Exceptions from either path are logged, not thrown.
                if (proxy.UpdateTreeNode()) {
                    proxy.UnregisterConfig(eventArgs);
                } else {
                    proxy.SendToDisplays(eventArgs);
                }
            }
        } catch (Exception exc) {
            AssignerService.TraceEvent(TraceEventType.Error, 0, "InjectProxyDisplay failed with {0}", exc);
        }
    }

    internal void CloseActivator(ServerLocation location, int controlHandle, int functionHandle, PrepareEventArgs eventArgs) {
        try {
            var proxy = FindProxyFunction(location, controlHandle);

            if (proxy != null) {
                if (proxy.UpdateTreeNode()) {
                    proxy.UnregisterConfig(eventArgs);
                } else {
                    // The function handle is stored on the proxy before ViewFile runs, and only in
                    // this branch.
                    proxy.PublishActivator = functionHandle;
                    proxy.ViewFile(eventArgs, true);
                }
            }
        } catch (Exception exc) {
            AssignerService.TraceEvent(TraceEventType.Error, 0, "InjectProxyPrepareAndControlInfo failed with {0}", exc);
        }
    }

    internal void DetachDockingPane() {
        // Each entry's ClearOptions runs while the map is locked. Any other thread that needs the
        // map waits until the whole loop finishes.
        lock (this.Servers) {
            foreach (var server in this.Servers) {
                server.Value.ClearOptions();
            }
        }
    }

    internal void ClearOptions() {
        // Calls LoadPath on each entry while holding the lock, as DetachDockingPane does with
        // ClearOptions.
        lock (this.Servers) {
            foreach (var server in this.Servers) {
                server.Value.LoadPath();
            }
        }
    }

    /// <summary>
    ///     Ask the remote controller (which could be remote or local) for a
    ///     function it can execute.
    /// </summary>
    internal void LoadPath(ServerLocation location, ControlId control, FunctionId function, AssignerFunctionLocation assignerFunctionLocation) {
        AssignerService.TraceEvent(TraceEventType.Information, 0, "Ask server {0} for remote assignment:", location);
        AssignerService.TraceEvent(TraceEventType.Information, 0, "    Control  [{0}]", control);
        AssignerService.TraceEvent(TraceEventType.Information, 0, "    Function [{0} {1}]", function, assignerFunctionLocation);

        // The request is traced before the lookup, so it appears in the log even when the location
        // is unknown.
        var value = GetFromDictionaryRemoteServerInfo(location);

        if (value != null) {
            value.SearchBookmark(control, function, assignerFunctionLocation);
        } else {
            AssignerService.TraceEvent(TraceEventType.Error, 0, "MakeRemoteAssignment: Failed to find server at location {0} assigning [{1} {2}] -> [{3}]", location, function, assignerFunctionLocation, control);
        }
    }

    internal AssignableFunction? FreeContext(FunctionId functionId, AssignerFunctionLocation functionLocation, ServerLocation location) {
        AssignableFunction? ret = null;
        // functionLocation takes no part in the lookup; it is used only in the error message.
        var value = GetFromDictionaryRemoteServerInfo(location);

        if (value != null) {
            ret = value.FreeContext(functionId);
        } else {
            AssignerService.TraceEvent(TraceEventType.Error, 0, "FindFunction: no connection to server at location {0} when finding function [{1} {2}]", location, functionId, functionLocation);
        }

        return ret;
    }

    internal void SearchBookmark(ProxyPrepareDisplayData value) {
        // Only enqueues; the expiry is carried out later on the queue's thread by
        // proxyFunctionExpireAction.
        proxyFunctionsToBeExpiredQueue.Enqueue(value);
    }

    internal int ProcessDialog() {
        // Read under the lock, but the count can change as soon as the lock is released.
        lock (this.Servers) {
            return this.Servers.Count;
        }
    }

    void CreateCommands() {
        CmdLevel clientsLevel;

        // "CLients" becomes a sub-level holding "List", while "LPfuncs" is added directly to the
        // parent level and reads servers through getServers.
        parentLevel.AddCmd(
            clientsLevel = new CmdLevel(
                "CLients",
                "Client diagnostics."
            )
        );

        parentLevel.AddCmd(
            new ListProxyFunctionsCommand(
                "LPfuncs",
                "[options] List PROXY functions (case sensitive). Help for options",
                getServers,
                null
            ).Cmd
        );

        clientsLevel.AddCmd(
            new Cmd(
                "List",
                "List all the clients we have.",
                getClients
            )
        );
    }

    /// <summary>
    /// A null argument returns a copy of the whole map. Otherwise each requested location is mapped
    /// to its entry. Example: if A and B are requested and only A is registered, this prints B,
    /// lists the registered locations and returns null. ToDictionary throws ArgumentException when
    /// the same location is requested twice.
    /// </summary>
    Dictionary<ServerLocation, AssignerRemoteServerInfo>? getServers(ServerLocation[]? requestedLocations) {
        if (requestedLocations == null) {
            Dictionary<ServerLocation, AssignerRemoteServerInfo> ret;

            lock (this.Servers) {
                // Copied under the lock so the command can enumerate the result without holding
                // it.
                ret = new Dictionary<ServerLocation, AssignerRemoteServerInfo>(this.Servers);
            }

            return ret;
        } else {
            var refinedServers = requestedLocations
                .ToDictionary(loc => loc, GetFromDictionaryRemoteServerInfo);

            var noServerForLocation = refinedServers.Where(c => c.Value == null).ToArray();

            if (noServerForLocation.Length > 0) {
                Console.WriteLine(
                    "No servers registered for location(s) {0} only the following locations are registered:",
                    noServerForLocation.AsString(false, true, " "));

                ListRegisteredServers();

                return null;
            } else {
                return refinedServers;
            }
        }
    }

    void ListRegisteredServers() {
        lock (this.Servers) {
            foreach (var server in this.Servers.Keys) {
                Console.WriteLine(server);
            }
        }
    }

    void getClients() {
        Console.WriteLine("Our clients which allow us to connect to remote servers:");

        lock (this.Servers) {
            foreach (var server in this.Servers.Keys) {
                // Each entry is printed through its ToString, while the lock is held.
                Console.WriteLine("  Client for location {0}: {1}", server, this.Servers[server]);
            }
        }
    }

    /// <summary>
    /// Guarded by locking the dictionary itself. The shown code only adds entries and never removes
    /// them.
    /// </summary>
    readonly Dictionary<ServerLocation, AssignerRemoteServerInfo> Servers = new Dictionary<ServerLocation, AssignerRemoteServerInfo>();
    readonly CmdLevel parentLevel;
    /// <summary>
    /// Not readonly because it is assigned in FetchExpiryQueue instead of the constructor's
    /// initializer; it is set before the constructor returns.
    /// </summary>
    PcDataQueue<ProxyPrepareDisplayData> proxyFunctionsToBeExpiredQueue;
}
}
