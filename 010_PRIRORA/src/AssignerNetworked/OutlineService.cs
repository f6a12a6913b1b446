/*
 * Keeps a lock-guarded map from server location to one AssignerRemoteServerInfo per registered
 * AssignerClient, and routes per-location requests to the matching entry: reassignments, waits for
 * connection, message and value injection, and function lookups. A location with no entry is
 * logged as an error. The constructor registers console diagnostic commands under the given
 * command level and creates a queue whose handler processes function-handle expiry elements.
 * Entries are added only by RegisterTreeNode and never removed here, so a location must be
 * registered before any other call for it can find anything. Nearly every lookup goes through
 * FindServerInfo, which holds the lock only for the read, so the entry it returns is used outside
 * the lock.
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

#pragma warning disable 162

namespace PRIRORA.AssignerNetworked
{
	/// <summary>
	/// The reason AssignerServer is in a separate file to the ICore implementation AssignerService is that the service
	/// is basic services provided by Assigner, whereas AssignerServer provides several services including building a ClientsIdeaOfServerLocation 
	/// of clients which register with this AssignerServer.
	/// </summary>
	internal class OutlineService
	{
		private readonly CmdLevel commandLevel;
		/// <summary>
		/// Assigned once by CreateExpiryQueue during construction; EditDomain relies on it being
		/// set and enqueues without a null check.
		/// </summary>
		private PcDataQueue<ProxyPrepareDisplayData> expiryQueue;
		/// <summary>
		/// Keyed by each client's ServerLocationFromClient; every read or write locks on this
		/// dictionary object itself.
		/// </summary>
		private readonly Dictionary<ServerLocation, AssignerRemoteServerInfo> servers = new Dictionary<ServerLocation, AssignerRemoteServerInfo>();
		
		internal OutlineService(CmdLevel parentLevel)
		{
			commandLevel = parentLevel;
			// The commands added here capture GetServers and ListClients, which read the same
			// servers map that later registrations fill.
			AddCommands();
			CreateExpiryQueue();
		}

		/// <summary>
		/// One trace source is shared by all instances and is also handed to every
		/// AssignerRemoteServerInfo built in RegisterTreeNode, so their traces go to the same
		/// source.
		/// </summary>
		private static readonly SeverityTraceSource log = new SeverityTraceSource("AssignerClientManager", SourceLevels.Warning);

		/// <summary>
		/// Returns null when the location was never registered; the lock covers only the
		/// TryGetValue, not the caller's later use of the entry.
		/// </summary>
		private AssignerRemoteServerInfo FindServerInfo(ServerLocation location)
		{
			AssignerRemoteServerInfo info;
			lock (servers)
				servers.TryGetValue(location, out info);

			return info;
		}

		internal void RegisterTreeNode(AssignerClient client)
		{
			// The entry is built before the lock is taken, so a duplicate registration still
			// constructs an AssignerRemoteServerInfo that is then simply not stored.
			var info = new AssignerRemoteServerInfo(client, log, commandLevel);

			lock (servers)
			{
				// The first registration for a location wins; a second client with the same
				// location is logged as an error and the existing entry is kept.
				if (!servers.ContainsKey(client.ServerLocationFromClient))
				{
					servers.Add(client.ServerLocationFromClient, info);
				}
				else
				{
					log.TraceEvent(TraceEventType.Error, 0, "Assigner: Attempt to register client for remote service for location {0} but it is already registered", client.ServerLocationFromClient);
				}
			}
		}

		internal AssignerClient OpenCondition(ServerLocation location)
		{
			// Yields null for an unregistered location, through the null-conditional access.
			return FindServerInfo(location)?.JoinXmlFile;
		}

		internal void ResolveOutline(ServerLocation location)
		{
			log.TraceEvent(TraceEventType.Information, 0, "Remake remote assignments for location {0}", location);

			var info = FindServerInfo(location);

			if (info != null)
				info.InsertGroup();
			else
				log.TraceEvent(TraceEventType.Error, 0, "RemakeRemoteAssignmentsForLocation: could not find server information for location {0}", location);
		}

		/// <summary>
		/// Waits for all clients to connect and subscribe.
		/// </summary>
		/// <param name="waitTimeout"> Max time to wait in ms (-1 for forever).</param>
		/// <param name="defaultsFilter">Clients that are not waited for (null means wait for all currently known).</param>
		/// <returns>The last clients that have not yet connected and subscribed.  Empty if all desired clients did (can then call CreateProxyFunctions and/or CreateProxyDisplays)</returns>
		internal List<ServerLocation> BuildMethod(int waitTimeout = -1, List<ServerLocation> defaultsFilter = null)
		{
			// Environment.TickCount is in milliseconds, which is the unit waitTimeout is compared
			// in below.
			var startTime = Environment.TickCount;

			List<AssignerRemoteServerInfo> remainingClients;

			lock (servers)
				remainingClients = new List<AssignerRemoteServerInfo>(servers.Values);

			if (defaultsFilter != null)
				remainingClients.RemoveAll(info => defaultsFilter.Contains(info.JoinXmlFile.ServerLocationFromClient));

			while (remainingClients.Count > 0)
			{
				var changed = false;

				// Each pass removes at most one subscribed client and then breaks, because
				// removing from the list being enumerated ends the enumeration; with three clients
				// already subscribed it takes three passes, none of which sleep.
				foreach (var item in remainingClients)
				{
					if (item.JoinXmlFile.ConnectedAndSubscribed())
					{
						remainingClients.Remove(item);
						changed = true;
						log.TraceEvent(TraceEventType.Information, 0, "Waited {0} for {1} client {2} to connect and subscribe", Environment.TickCount - startTime, item.JoinXmlFile.ServerLocationFromClient, item.JoinXmlFile.Name);
						break;
					}
				}

				// The ticks elapsed since startTime are compared against the timeout in ms, so with a 5000
				// ms timeout started at tick 1000 the loop gives up once the tick passes 6000. A
				// value of -1 disables the check and only shutdown or all clients subscribing ends
				// the wait.
				if (waitTimeout != -1 && unchecked(Environment.TickCount - startTime) > waitTimeout)
				{
					log.TraceEvent(TraceEventType.Information, 0, "Timed out waiting for clients [" + remainingClients.AsString(false, false) + "] to connect and subscribe");
					break;
				}

				// Shutdown ends the wait early, and any clients still unsubscribed are returned as
				// if the wait had timed out.
				if (LifetimeManagement.ApplicationHasBegunShuttingDown)
					break;

				// The thread sleeps only when a pass removed nothing, so the loop polls every 100
				// ms while it waits and moves on at once after each removal.
				if (!changed)
					Thread.Sleep(100);
			}

			// The result holds the locations still not connected and subscribed; an empty list
			// means every awaited client made it.
			return remainingClients.Select(info => info.JoinXmlFile.ServerLocationFromClient).ToList();
		}

		/// <summary>
		/// Waiting is delegated to the entry's TestEmulator with the given timeout; an unknown
		/// location returns false without waiting.
		/// </summary>
		internal bool EditTextFile(ServerLocation location, int timeout)
		{
			var success = false;
			int startTime = Environment.TickCount;

			var info = FindServerInfo(location);

			if (info != null)
			{
				success = info.TestEmulator(timeout);
				log.TraceEvent(TraceEventType.Information, 0, "Waited {0} for {1} client {2} to connect functions success {3}", Environment.TickCount - startTime, info.JoinXmlFile.ServerLocationFromClient, info.JoinXmlFile.Name, success);
			}
			else
				log.TraceEvent(TraceEventType.Error, 0, "WaitForClientsFunctionsToConnect: No client for location {0}.", location);

			return success;
		}

		/// <summary>
		/// Performs the same TestEmulator call as EditTextFile but logs neither the elapsed time
		/// nor an unknown location.
		/// </summary>
		internal bool DetachDirectory(ServerLocation location, int timeout)
		{
			var result = false;

			var proxyInformation = FindServerInfo(location);

			if (proxyInformation != null)
			{
				result = proxyInformation.TestEmulator(timeout);
			}

			return result;
		}
		
		internal bool SaveAssembly(ServerLocation location)
		{
			var success = false;

			var info = FindServerInfo(location);

			if (info != null)
			{
				// The out value from CleanDrive is discarded; only its boolean result decides
				// whether InsertGroup runs next.
				success = info.CleanDrive(true, true, out _);

				if (success)
					info.InsertGroup();
				else
					log.TraceEvent(TraceEventType.Error, 0, "ReassignToService: failed to recreate proxy controls and remake remote assignments for location {0}.", location);
			}
			else
				log.TraceEvent(TraceEventType.Error, 0, "ReassignToService: could not find server information for location {0}", location);

			return success;
		}
	
		internal void CloseAssistant(ServerLocation location)
		{
			// Does nothing for an unregistered location.
			FindServerInfo(location)?.SelectAssistant(true);
		}

		internal void ReduceOptions(ServerLocation location, int functionHandle, MsgEventArgs args)
		{
			// Any exception from the lookup or the send is caught and logged, so callers never see
			// it; an unknown handle or location is skipped silently apart from the lookup's own
			// log.
			try
			{
				var proxyFunction = FindProxyFunction(location, functionHandle);
				proxyFunction?.SendMessage(args);
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, 0, "InjectProxyDisplayMessage failed with {0}", e);
			}
		}

		internal void DisconnectPackage(ServerLocation location, int functionHandle, MsgEventArgs args)
		{
			try
			{
				var proxyFunction = FindProxyFunction(location, functionHandle);
				proxyFunction?.AllSendMessage(args);
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, 0, "InjectProxyAllDisplayMessage failed with {0}", e);
			}
		}

		/// <summary>
		/// Runs on the expiry queue's handler path, and passes both handles to the entry's
		/// OpenDatabase.
		/// </summary>
		private void ExpireProxyFunctionReceivedFromServer(ServerLocation location, int functionHandle, int controlHandle)
		{
			var info = FindServerInfo(location);

			if (info != null)
				info.OpenDatabase(functionHandle, controlHandle);
			else
				log.TraceEvent(TraceEventType.Error, 0, "ExpireProxyFunctionReceivedFromServer cannot find server at location {0}", location);
		}

		private void ProxyFunctionExpireAction(ProxyPrepareDisplayData data)
		{
			try
			{
				// Only ReturnExpiredFunctionHandleBatchElem elements cause an expiry; any other
				// element type is just freed.
				if (data.Elem is ReturnExpiredFunctionHandleBatchElem handleMsg)
				{
					var msg = handleMsg;
					ExpireProxyFunctionReceivedFromServer(data.ClientsIdeaOfServerLocation, msg.FunctionHandle, msg.ControlHandle);
				}

				// Free is reached only when the expiry path did not throw, so an exception leaves
				// the element unfreed.
				data.Free();
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, 0, "ProxyFunctionExpireAction: Error handling proxy function expiry {0}", e);

				// The exception is rethrown only when
				// ProcessUtil.UnhandledExceptionsTerminateProcess is set; otherwise it is logged
				// and swallowed.
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;
			}
		}

		private void CreateExpiryQueue()
		{
			// ProxyFunctionExpireAction is the handler for each enqueued element, and
			// ThreadPriority.Lowest is passed as the queue's thread priority.
			expiryQueue = new PcDataQueue<ProxyPrepareDisplayData>("Assigner Handle Proxy Function Expiry", log, ProxyFunctionExpireAction, ThreadPriority.Lowest);
		}

		internal void BuildSelection(ServerLocation location, FunctionId function)
		{
			// Fire and forget: the caller returns at once, and failures in the task surface only
			// in the log.
			Task.Run(() =>
				     {
					     try
					     {
						     ThreadManager.AddAndSetDebugName("InformNewRemoteFunctionAdded");

						     AddNewRemoteFunction(location, function);
					     }
					     catch (Exception e)
					     {
						     log.TraceEvent(TraceEventType.Error, 0, "InformNewRemoteFunctionAdded: {0}", e);
					     }
					     finally
					     {
						     // The debug name is cleared in finally, so the pooled thread does not
						     // keep it after either success or failure.
						     ThreadManager.ClearDebugName();
					     }
				     });
		}

		private void AddNewRemoteFunction(ServerLocation location, FunctionId function)
		{
			var proxyInformation = FindServerInfo(location);

			if (proxyInformation != null)
				proxyInformation.DeletePane(function);
			else
				log.TraceEvent(TraceEventType.Error, 0, "FindProxyFunction cannot find server at location {0}", location);
		}

		internal void ChangeVector(ServerLocation location, int functionHandle, ValueEventArgs args)
		{
			try
			{
				var proxyFunction = FindProxyFunction(location, functionHandle);

				if (proxyFunction != null)
				{
					// ReducePackage chooses the route: when it is false the value goes to
					// SendToDisplays, otherwise DeployDirectory receives it.
					if (!proxyFunction.ReducePackage())
					{
						proxyFunction.SendToDisplays(args);
					}
					else
					{
						proxyFunction.DeployDirectory(args);
					}
				}
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, 0, "InjectProxyDisplay failed with {0}", e);
			}
		}

        internal void FormatOutline(ServerLocation location, int functionHandle, int index, PrepareEventArgs args)
        {
            try
            {
                var proxyInformation = FindProxyFunction(location, functionHandle);

                if (proxyInformation != null)
                {
                    if (!proxyInformation.ReducePackage())
                    {
                        // The index is stored on the function before ReduceAssistant is called, so
                        // that call runs with this index already set.
                        proxyInformation.UncheckAssistant = index;
                        proxyInformation.ReduceAssistant(args, true);
                    }
                    else
                        proxyInformation.DeployDirectory(args);
                }
            }
            catch (Exception e)
            {
                log.TraceEvent(TraceEventType.Error, 0, "InjectProxyPrepareAndControlInfo failed with {0}", e);
            }
        }

		/// <summary>
		/// Retrieve the proxy function in the given AssignerClient based on the server location.
		/// </summary>
		/// <returns>The proxy function if found or null.</returns>
		private ProxyAssignerFunction FindProxyFunction(ServerLocation location, int functionHandle)
		{
			ProxyAssignerFunction proxyFunction = null;

			var proxyInformation = FindServerInfo(location);

			if (proxyInformation != null)
				proxyFunction = proxyInformation.ClearImage(functionHandle);
			else
				log.TraceEvent(TraceEventType.Error, 0, "FindProxyFunction cannot find server at location {0}", location);

			return proxyFunction;
		}

		internal void NavigateMemory()
		{
			// The lock is held across the whole loop, so registrations and lookups wait until
			// CleanOutline has run on every entry.
			lock (servers)
			{
				foreach (var item in servers)
				{
					item.Value.CleanOutline();
				}
			}
		}

		internal void JoinXmlFile()
		{
			lock (servers)
			{
				foreach (var item in servers)
				{
					// Same pattern as NavigateMemory, calling EditDomain on each entry while
					// holding the lock.
					item.Value.EditDomain();
				}
			}
		}

		internal void FindPane(ServerLocation location, ControlId control, FunctionId function, AssignerFunctionLocation functionLocation)
		{
			log.TraceEvent(TraceEventType.Information, 0, "Ask server {0} for remote assignment:", location);
			log.TraceEvent(TraceEventType.Information, 0, "    Control  [{0}]", control);
			log.TraceEvent(TraceEventType.Information, 0, "    Function [{0} {1}]", function, functionLocation);

			var proxyInformation = FindServerInfo(location);

			if (proxyInformation != null)
				proxyInformation.CheckGroup(control, function, functionLocation);
			else
				log.TraceEvent(TraceEventType.Error, 0, "MakeRemoteAssignment: Failed to find server at location {0} assigning [{1} {2}] -> [{3}]", location, function, functionLocation, control);
		}

		internal AssignableFunction CleanOutline(FunctionId function, AssignerFunctionLocation functionLocation, ServerLocation location)
		{
			AssignableFunction af = null;

			var proxyInformation = FindServerInfo(location);

			if (proxyInformation != null)
				af = proxyInformation.AttachComponent(function);
			else
				log.TraceEvent(TraceEventType.Error, 0, "FindFunction: no connection to server at location {0} when finding function [{1} {2}]", location, function, functionLocation);

			return af;
		}

		internal void EditDomain(ProxyPrepareDisplayData data)
		{
			// Hands the data to the expiry queue, so processing happens in
			// ProxyFunctionExpireAction rather than on the caller's thread.
			expiryQueue.Enqueue(data);
		}

		internal int AttachComponent()
		{
			lock (servers)
				return servers.Count;
		}


		private void AddCommands()
		{
			CmdLevel cl;

			// cl is assigned inside the argument so that the List command below is added under the
			// new CLients level.
			commandLevel.AddCmd(cl = new CmdLevel("CLients", "Client diagnostics."));
			// LPfuncs is attached directly to the parent level, not under CLients, and uses
			// GetServers to choose which servers to inspect.
			commandLevel.AddCmd(new ListProxyFunctionsCommand("LPfuncs", "[options] List PROXY functions (case sensitive). Help for options", GetServers, null).Cmd);
			cl.AddCmd(new Cmd("List", "List all the clients we have.", ListClients));
		}

		private void ListLocations()
		{
			lock (servers)
			{
				foreach (var loc in servers.Keys)
				{
					Console.WriteLine(loc);
				}
			}
		}

		private Dictionary<ServerLocation, AssignerRemoteServerInfo> GetServers(ServerLocation[] locations)
		{
			// A null array means all servers, and a copy is returned so the caller can enumerate
			// it without the lock.
			if (locations == null)
			{
				Dictionary<ServerLocation, AssignerRemoteServerInfo> tmp;

				lock (servers)
					tmp = new Dictionary<ServerLocation, AssignerRemoteServerInfo>(servers);

				return tmp;
			}

			// Each requested location maps to its entry, or to null when it is not registered.
			var rtn = locations.ToDictionary(location => location, FindServerInfo);

			var notFound = rtn.Where(pair => pair.Value == null).ToArray();
			// If any location is missing the whole request yields null, after the missing
			// locations and the registered ones are printed.
			if (notFound.Length > 0)
			{
				Console.WriteLine("No servers registered for location(s) {0} only the following locations are registered:", notFound.AsString());
				ListLocations();
				return null;
			}

			return rtn;
		}

		private void ListClients()
		{
			Console.WriteLine("Our clients which allow us to connect to remote servers:");
			lock (servers)
			{
				foreach (var k in servers.Keys)
				{
					// Each entry is printed through its string formatting, with the key looked up
					// again while the lock is held.
					Console.WriteLine("  Client for location {0}: {1}", k, servers[k]);
				}
			}
		}
	}
}
