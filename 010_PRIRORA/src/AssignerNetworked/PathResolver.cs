/*
 * Keeps a lock-guarded registry of remote server info objects, one per AssignerClient registered
 * through BatchBuildServer and keyed by the client's ServerLocation. Most internal methods look up
 * the entry for a location and forward the call to it; many of them trace an error when no entry
 * is registered. ShowSymbol polls the registered clients until each is connected and subscribed, a
 * timeout passes or shutdown begins. Expiry data passed to QuoteFile is handed to a low-priority
 * producer-consumer queue and handled by ProxyFunctionExpireAction, while new-function notices run
 * on a thread pool task. The constructor also adds console diagnostic commands under the given
 * command level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AssignerClientLib;
using AssignerLib;
using PRIRORA.CmdInterp;
using NetworkTypes;
using PRIRORA.Severity;
using UtilsLib;

namespace PRIRORA.AssignerNetworked {
  internal class PathResolver {
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("AssignerClientManager", System.Diagnostics.SourceLevels.Warning);
    private readonly CmdLevel rootLevel;
    /// <summary>
    /// Access from registration, the thread pool task, the expiry queue thread and console commands
    /// always locks on this dictionary itself.
    /// </summary>
    private readonly Dictionary<ServerLocation,AssignerRemoteServerInfo> servers = new Dictionary<ServerLocation, AssignerRemoteServerInfo>();
    /// <summary>
    /// Assigned once in the constructor; QuoteFile enqueues into it, so it must exist before any
    /// expiry data arrives.
    /// </summary>
    private PcDataQueue<ProxyPrepareDisplayData> expiryQueue;

    internal PathResolver(CmdLevel commandLevel) {
      rootLevel = commandLevel;
      AddCommands();
      CreateExpiryQueue();
    }

    /// <summary>
    /// Returns null for an unregistered location. The lock covers only the lookup, so callers use
    /// the returned object outside the lock.
    /// </summary>
    private AssignerRemoteServerInfo GetServerInfo(ServerLocation location) {
      AssignerRemoteServerInfo remoteServer;
      lock (servers) {
        servers.TryGetValue(location, out remoteServer);
      }
      return remoteServer;
    }

    internal void BatchBuildServer(AssignerClient client) {
      // Built before the lock is taken; on a duplicate location the new object is not stored and
      // the first registration stays in place.
      AssignerRemoteServerInfo remoteServer = new AssignerRemoteServerInfo(client, trace, rootLevel);
      lock (servers) {
        if (!servers.ContainsKey(client.ServerLocationFromClient)) {
          servers.Add(client.ServerLocationFromClient, remoteServer);
        } else {
          trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Assigner: Attempt to register client for remote service for location {0} but it is already registered", client.ServerLocationFromClient);
        }
      }
    }

    internal AssignerClient SaveReference(ServerLocation location) {
      AssignerRemoteServerInfo remoteServerInfo = GetServerInfo(location);
      // Yields the client held by the registered info, or null when the location is unknown.
      return remoteServerInfo != null ? remoteServerInfo.IncreaseSolution : null;
    }

    internal void DetachPackage(ServerLocation location) {
      trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Remake remote assignments for location {0}", location);
      AssignerRemoteServerInfo remoteServerInfo = GetServerInfo(location);
      if (remoteServerInfo != null) {
        remoteServerInfo.ReduceView();
      } else {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RemakeRemoteAssignmentsForLocation: could not find server information for location {0}", location);
      }
    }

    /// <summary>
    /// Returns the locations whose clients did not reach connected-and-subscribed; an empty list
    /// means all did. A timeoutMillis of -1 disables the timeout, so only success or shutdown ends
    /// the wait.
    /// </summary>
    internal List<ServerLocation> ShowSymbol(int timeoutMillis = -1, List<ServerLocation> excludedLocations = null) {
      int snapshotTimeMillis = Environment.TickCount;
      List<AssignerRemoteServerInfo> remoteServerInfos;
      lock (servers) {
        // Copying under the lock lets the polling loop run without holding it; servers registered
        // after this point are not waited for.
        remoteServerInfos = new List<AssignerRemoteServerInfo>(servers.Values);
      }

      if (excludedLocations != null) {
        // Exclusion compares against each client's own ServerLocationFromClient, not the
        // dictionary key.
        remoteServerInfos.RemoveAll(new Predicate<AssignerRemoteServerInfo>(info => excludedLocations.Contains(info.IncreaseSolution.ServerLocationFromClient)));
      }
      while (remoteServerInfos.Count > 0) {
        bool removed = false;
        // Removing an item invalidates this enumerator, so the loop breaks right after one removal
        // and the while loop rescans; each pass removes at most one client.
        foreach (AssignerRemoteServerInfo remoteServerInfo in remoteServerInfos) {
          if (remoteServerInfo.IncreaseSolution.ConnectedAndSubscribed()) {
            remoteServerInfos.Remove(remoteServerInfo);
            removed=true;
            trace.TraceEvent(
              System.Diagnostics.TraceEventType.Information, 0,
              "Waited {0} for {1} client {2} to connect and subscribe",
              Environment.TickCount - snapshotTimeMillis, remoteServerInfo.IncreaseSolution.ServerLocationFromClient, remoteServerInfo.IncreaseSolution.Name);
            break;
          }
        }
        // The unchecked subtraction keeps elapsed time right when TickCount wraps: snapshot
        // 2147483600 and a reading 100 ms later of -2147483596 give -2147483596 - 2147483600 =
        // 100. The check runs after the scan, so a client ready at the deadline is still removed
        // first.
        if (timeoutMillis != -1 && unchecked(Environment.TickCount - snapshotTimeMillis) > timeoutMillis) {
          trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Timed out waiting for clients [" + remoteServerInfos.AsString(false, false, " ") + "] to connect and subscribe");
          break;
        }

        if (LifetimeManagement.ApplicationHasBegunShuttingDown) {
          break;
        }

        // Sleeping only when nothing was removed lets several ready clients drain in back-to-back
        // passes without a 100 ms delay each.
        if (!removed) {
          Thread.Sleep(100);
        }
      }
      return remoteServerInfos.Select(info => info.IncreaseSolution.ServerLocationFromClient).ToList();
    }


    /// <summary>
    /// Returns false for an unknown location, otherwise the result of ExitComponent with the given
    /// timeout, and traces the elapsed time.
    /// </summary>
    internal bool DeployMenu(ServerLocation location, int timeoutMillis) {
      bool returnTrue = false;
      int snapshotTimeMillis = Environment.TickCount;
      AssignerRemoteServerInfo remoteServerInfo = GetServerInfo(location);
      if (remoteServerInfo != null) {
        returnTrue = remoteServerInfo.ExitComponent(timeoutMillis);
        trace.TraceEvent(
          System.Diagnostics.TraceEventType.Information, 0,
          "Waited {0} for {1} client {2} to connect functions success {3}",
          Environment.TickCount - snapshotTimeMillis,
          remoteServerInfo.IncreaseSolution.ServerLocationFromClient, remoteServerInfo.IncreaseSolution.Name,returnTrue);
      } else {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WaitForClientsFunctionsToConnect: No client for location {0}.", location);
      }
      return returnTrue;
    }

    /// <summary>
    /// Same call as DeployMenu, but with no trace of elapsed time and no error trace for an unknown
    /// location.
    /// </summary>
    internal bool PublishPartition(ServerLocation location, int timeoutMillis) {
      bool returnTrue = false;
      AssignerRemoteServerInfo remoteServerInfo = GetServerInfo(location);
      if (remoteServerInfo != null) {
        returnTrue = remoteServerInfo.ExitComponent(timeoutMillis);
      }
      return returnTrue;
    }

    /// <summary>
    /// ReduceView runs only when ProcessEditor succeeds; the result is false for an unknown
    /// location or a failed ProcessEditor.
    /// </summary>
    internal bool RemoveTeltanex(ServerLocation location) {
      bool returnTrue = false;
      AssignerRemoteServerInfo remoteServerInfo = GetServerInfo(location);
      if (remoteServerInfo != null) {
        int funcId;
        returnTrue = remoteServerInfo.ProcessEditor(true, true, out funcId);
        if (returnTrue) {
          remoteServerInfo.ReduceView();
        } else {
          trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ReassignToService: failed to recreate proxy controls and remake remote assignments for location {0}.", location);
        }
      } else {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ReassignToService: could not find server information for location {0}", location);
      }
      return returnTrue;
    }

    /// <summary>
    /// An unknown location is ignored without any trace.
    /// </summary>
    internal void UncheckQueue(ServerLocation location) {
      AssignerRemoteServerInfo remoteServerInfo = GetServerInfo(location);
      if (remoteServerInfo != null) {
        remoteServerInfo.OrderConfig(true);
      }
    }

    /// <summary>
    /// Exceptions are caught and traced, so they never reach the caller; an unknown location or
    /// function handle means nothing is sent.
    /// </summary>
    internal void QuoteProject(ServerLocation location, int functionHandle, MsgEventArgs message) {
      try {
        ProxyAssignerFunction proxyAssignerFunction = FindProxyFunction(location, functionHandle);
        if (proxyAssignerFunction != null) {
          proxyAssignerFunction.SendMessage(message);
        }
      } catch (Exception e) {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InjectProxyDisplayMessage failed with {0}", e);
      }
    }

    /// <summary>
    /// Same lookup and error handling as QuoteProject, but forwards through AllSendMessage instead
    /// of SendMessage.
    /// </summary>
    internal void SearchProject(ServerLocation location, int functionHandle, MsgEventArgs message) {
      try {
        ProxyAssignerFunction proxyAssignerFunction = FindProxyFunction(location, functionHandle);
        if (proxyAssignerFunction != null) {
          proxyAssignerFunction.AllSendMessage(message);
        }
      } catch (Exception e) {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InjectProxyAllDisplayMessage failed with {0}", e);
      }
    }

    private void ExpireProxyFunction(ServerLocation location, int functionHandle, int controlHandle) {
      AssignerRemoteServerInfo remoteServerInfo = GetServerInfo(location);
      if (remoteServerInfo != null) {
        remoteServerInfo.CleanDeployment(functionHandle, controlHandle);
      } else {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ExpireProxyFunctionReceivedFromServer cannot find server at location {0}", location);
      }
    }

    /// <summary>
    /// Runs on the expiry queue's worker thread. Only ReturnExpiredFunctionHandleBatchElem elements
    /// cause an expiry, but Free is called for every element that gets past the type check without
    /// throwing.
    /// </summary>
    private void ProxyFunctionExpireAction(ProxyPrepareDisplayData data) {
      try {
        if (data.Elem is ReturnExpiredFunctionHandleBatchElem batchElem) {
          ExpireProxyFunction(data.ClientsIdeaOfServerLocation, batchElem.FunctionHandle, batchElem.ControlHandle);
        }
        data.Free();
      } catch (Exception e) {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ProxyFunctionExpireAction: Error handling proxy function expiry {0}", e);
        // When the process is set to terminate on unhandled exceptions the error is rethrown after
        // tracing; otherwise it is swallowed and the queue moves on.
        if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
      }
    }

    private void CreateExpiryQueue() {
      // Items are handled by ProxyFunctionExpireAction on a Lowest-priority thread, so expiry work
      // yields to other threads.
      expiryQueue = new PcDataQueue<ProxyPrepareDisplayData>("Assigner Handle Proxy Function Expiry", trace, ProxyFunctionExpireAction, ThreadPriority.Lowest);
    }

    /// <summary>
    /// Returns at once; AddRemoteFunction runs on the thread pool and its exceptions are only
    /// traced. The debug name is cleared in finally so the pooled thread does not keep it.
    /// </summary>
    internal void RebuildAssembly(ServerLocation location, FunctionId functionId) {
      Task.Run(()=> {
        try {
          ThreadManager.AddAndSetDebugName("InformNewRemoteFunctionAdded");
          AddRemoteFunction(location, functionId);
        } catch(Exception e) {
          trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InformNewRemoteFunctionAdded: {0}", e);
        } finally {
          ThreadManager.ClearDebugName();
        }
      });
    }

    private void AddRemoteFunction(ServerLocation location, FunctionId functionId) {
      AssignerRemoteServerInfo remoteServerInfo = GetServerInfo(location);
      if (remoteServerInfo != null) {
        remoteServerInfo.SelectProject(functionId);
      } else {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "FindProxyFunction cannot find server at location {0}", location);
      }
    }

    /// <summary>
    /// ProcessPage picks the branch: false sends the value to displays, true passes it to
    /// TogglePath. Exceptions are traced and not rethrown.
    /// </summary>
    internal void SortDevice(ServerLocation location, int functionHandle, ValueEventArgs value) {
      try {
        ProxyAssignerFunction proxyAssignerFunction = FindProxyFunction(location, functionHandle);
        if (proxyAssignerFunction != null) {
          if (!proxyAssignerFunction.ProcessPage()) {
            proxyAssignerFunction.SendToDisplays(value);
          } else {
            proxyAssignerFunction.TogglePath(value);
          }
        }
      } catch (Exception e) {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InjectProxyDisplay failed with {0}", e);
      }
    }

    internal void CleanForm(ServerLocation location, int functionHandle, int controlHandle, PrepareEventArgs prepareArgs) {
      try {
        ProxyAssignerFunction proxyAssignerFunction = FindProxyFunction(location, functionHandle);
        if (proxyAssignerFunction != null) {
          if (!proxyAssignerFunction.ProcessPage()) {
            // Set before InsertProject, so the insert runs with the control handle already in
            // place.
            proxyAssignerFunction.OpenGroup = controlHandle;
            proxyAssignerFunction.InsertProject(prepareArgs, true);
          } else {
            proxyAssignerFunction.TogglePath(prepareArgs);
          }
        }
      } catch (Exception e) {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InjectProxyPrepareAndControlInfo failed with {0}", e);
      }
    }

    /// <summary>
    /// Null for an unknown location (with an error trace) or whatever AttachMenu returns for the
    /// handle.
    /// </summary>
    private ProxyAssignerFunction FindProxyFunction(ServerLocation location, int functionHandle) {
      ProxyAssignerFunction returnProxyAssignerFunction = null;
      AssignerRemoteServerInfo remoteServerInfo = GetServerInfo(location);
      if (remoteServerInfo != null) {
        returnProxyAssignerFunction = remoteServerInfo.AttachMenu(functionHandle);
      } else {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "FindProxyFunction cannot find server at location {0}", location);
      }
      return returnProxyAssignerFunction;
    }

    /// <summary>
    /// Called for each entry while the lock is held, so no registration can change the dictionary
    /// during enumeration.
    /// </summary>
    internal void ConnectConfig() {
      lock (servers) {
        foreach (KeyValuePair<ServerLocation,AssignerRemoteServerInfo> pair in servers) {
          pair.Value.QuoteFile();
        }
      }
    }

    /// <summary>
    /// Same locking pattern as ConnectConfig, calling SplitTextFile on each entry.
    /// </summary>
    internal void DeploySolution() {
      lock (servers) {
        foreach (KeyValuePair<ServerLocation, AssignerRemoteServerInfo> pair in servers) {
          pair.Value.SplitTextFile();
        }
      }
    }

    /// <summary>
    /// The Information traces are written before the lookup, so they appear even when the location
    /// turns out to be unknown.
    /// </summary>
    internal void IncreaseSolution(ServerLocation location, ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation) {
      trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Ask server {0} for remote assignment:", location);
      trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "    Control  [{0}]", controlId);
      trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "    Function [{0} {1}]", functionId,functionLocation);
      AssignerRemoteServerInfo remoteServerInfo = GetServerInfo(location);
      if (remoteServerInfo != null) {
        remoteServerInfo.FreePane(controlId, functionId, functionLocation);
      } else {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "MakeRemoteAssignment: Failed to find server at location {0} assigning [{1} {2}] -> [{3}]", location,functionId,functionLocation,controlId);
      }
    }

    /// <summary>
    /// Returns null when no server is registered for the location; functionLocation is used only in
    /// the error trace.
    /// </summary>
    internal AssignableFunction FormatActivator(FunctionId functionId, AssignerFunctionLocation functionLocation, ServerLocation location) {
      AssignableFunction func = null;
      AssignerRemoteServerInfo remoteServerInfo = GetServerInfo(location);
      if (remoteServerInfo != null) {
        func = remoteServerInfo.DisableEditor(functionId);
      } else {
        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "FindFunction: no connection to server at location {0} when finding function [{1} {2}]", location, functionId, functionLocation);
      }
      return func;
    }

    /// <summary>
    /// Returns right after enqueueing; the data is handled and freed later on the queue thread.
    /// </summary>
    internal void QuoteFile(ProxyPrepareDisplayData data) {
      expiryQueue.Enqueue(data);
    }

    /// <summary>
    /// Count of registered locations, read under the lock.
    /// </summary>
    internal int SplitTextFile() {
      lock (servers) {
        return servers.Count;
      }
    }


    /// <summary>
    /// Adds a "CLients" sub-level holding "List", and "LPfuncs" at the root level, which reads
    /// server data through GetServers.
    /// </summary>
    private void AddCommands() {
      CmdLevel subCommandLevel;
      rootLevel.AddCmd(subCommandLevel = new CmdLevel("CLients", "Client diagnostics."));
      rootLevel.AddCmd(new ListProxyFunctionsCommand("LPfuncs", "[options] List PROXY functions (case sensitive). Help for options", GetServers, null).Cmd);
      subCommandLevel.AddCmd(new Cmd("List", "List all the clients we have.", ListClients));
    }

    private void PrintLocations() {
      lock (servers) {
        foreach (ServerLocation serverLocation in servers.Keys) {
          Console.WriteLine(serverLocation);
        }
      }
    }

    /// <summary>
    /// With null locations it returns a copy of the whole registry. Otherwise it maps each given
    /// location through GetServerInfo; if any is unknown, for example [A, X] with only A
    /// registered, it prints X and the registered locations and returns null. ToDictionary throws
    /// when the array repeats a location.
    /// </summary>
    private Dictionary<ServerLocation,AssignerRemoteServerInfo> GetServers(ServerLocation[] locations) {
        if (locations == null) {
          lock (servers) {
            return new Dictionary<ServerLocation, AssignerRemoteServerInfo>(servers);
          }
      }
      Dictionary<ServerLocation, AssignerRemoteServerInfo> serverInfos = locations.ToDictionary(loc => loc, GetServerInfo);
      KeyValuePair<ServerLocation, AssignerRemoteServerInfo>[] noExist = serverInfos.Where(pair => pair.Value == null).ToArray();
      if (noExist.Length > 0) {
        Console.WriteLine("No servers registered for location(s) {0} only the following locations are registered:", noExist.AsString(false, true, " "));
        PrintLocations();
        return null;
      }
      return serverInfos;
    }


    /// <summary>
    /// Prints each registered location with its server info; the lock is held for all console
    /// writes.
    /// </summary>
    private void ListClients() {
      Console.WriteLine("Our clients which allow us to connect to remote servers:");
      lock (servers) {
        foreach (ServerLocation loc in servers.Keys) {
          Console.WriteLine("  Client for location {0}: {1}", loc, servers[loc]);
        }
      }
    }
  }
}
