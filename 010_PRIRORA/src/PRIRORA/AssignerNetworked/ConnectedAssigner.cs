/*
 * Extends Assigner so that assignments can reach controls and functions on other servers, through
 * per-server AssignerClient objects kept in clientTable, and can optionally host its own
 * AssignerService. Batches arriving from clients are split by element type: display, prepare and
 * expired-handle elements are wrapped in pooled ProxyPrepareDisplayData and queued to
 * HandleProxyPrepareDisplay, while new-function notices go straight to clientTable. FindFunction
 * and AssignByIdOrByReference route by location: ids for here or for this server are resolved
 * locally, and ids naming another server go through clientTable. Calls from the hosted service are
 * forwarded to subscriberManager. The constructor builds clientTable first, then the clients, the
 * optional service, the queue and finally subscriberManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PRIRORA.NetworkUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
 
using PRIRORA.AssignerClientLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerService;


namespace PRIRORA.AssignerNetworked
{
  public class ConnectedAssigner: Assigner, ISupportsAssignerClient, PRIRORA.AssignerService.ISupportsAssignerService
  {
    #region Private Static Data Members 
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("ConnectedAssigner", SourceLevels.Information);
    #endregion Private Static Data Members 
    #region Private Data Members 
    /// <summary>
    /// Null when startServer was false or service creation threw in the constructor.
    /// </summary>
    private readonly AssignerServiceManager serviceManager;
    /// <summary>
    /// Holds the AssignerClient for each remote server; the constructor treats a non-null
    /// QuoteActivity result for a location as an existing client.
    /// </summary>
    private readonly ActionTable clientTable;
    readonly AssignerSubscriberManager subscriberManager;
    
    private readonly ComponentType componentType;

    /// <summary>
    /// Every element queued here, whether from HandleBatchDisplay or EnqueueProxyPrepareDisplay, is
    /// handled by HandleProxyPrepareDisplay.
    /// </summary>
    PcDataQueue<ProxyPrepareDisplayData> proxyPrepareDisplayQueue;
    private readonly ServerLocation serverLocation;

    /// <summary>
    /// Taken from serviceManager, so it is null in the same cases; InformServiceOfNewFunction
    /// checks for that.
    /// </summary>
    private readonly AssignerService.AssignerService service;
    #endregion Private Data Members 

    #region Public Interface Properties 
    public PRIRORA.AssignerService.AssignerService Service => service;

    public override ServerLocation Location => serverLocation;
    #endregion Public Interface Properties 
    #region IAssigner
    /// <summary>
    /// Only sends a notice when a service exists and at least one subscriber would receive it;
    /// otherwise the new function is not announced remotely.
    /// </summary>
    protected override void InformServiceOfNewFunction(AssignableFunction newFunction)
    {
      if (Service != null && Service.HasSubscribers)
      {
        Service.AllBatchReturnNewFunctionAdded(new FunctionId(newFunction.Id));
      }
    }
    #endregion IAssigner
    #region ClientCreationInfo
    /// <summary>
    /// Settings for one remote server to connect to; an entry with the default ServerLocation is
    /// created before all others (see the constructor).
    /// </summary>
    public class ClientCreationInfo
    {
      public ClientCreationInfo()
      {
      }
      public ServerLocation ServerLocation { get; set; }
      public PRIRORA.NetworkDatabaseLib.NetworkComponentType ServerNetworkComponentType { get; set; }
      public bool DisableInputTimeout { get; set; }
    }
    #endregion ClientCreationInfo
    #region ClientCreationAndManagement
    /// <summary>
    /// A failing AssignerClient constructor is logged and swallowed, so no client is registered for
    /// that location and construction of the assigner goes on.
    /// </summary>
    private void CreateClient(ClientCreationInfo info, HostNetworkInfo netInfo)
    {
      try
      {
        AssignerClient client = new AssignerClient(info.ServerLocation, this, componentType, netInfo, info.ServerNetworkComponentType, info.DisableInputTimeout);

        // The new client is handed to clientTable here; without this step ClientForServerLocation
        // cannot return it later.
        clientTable.DisposeGroup(client);
      }
      catch (Exception ex)
      {
        trace.TraceEvent(TraceEventType.Error, 0, "Failed to create AssignerClient for {0} {1}", info.ServerLocation, ex);
      }
    }

    public AssignerClient ClientForServerLocation(ServerLocation location) => clientTable.QuoteActivity(location);
    #endregion ClientCreationAndManagement
    #region WaitForConnected
    /// <summary>
    /// Uses the same clientTable count that StatsCmd prints as the number of servers connected.
    /// </summary>
    public bool HasClients => clientTable.AddTemplate()>0;
    public List<ServerLocation> WaitForAssignerClientsToConnect(int timeout = -1, List<ServerLocation> ignoreList = null)
    {
      return clientTable.BatchBuildEmulator(timeout, ignoreList);
    }
    public bool WaitForClientsFunctionsToConnect(ServerLocation location, int timeout)
    {
      return clientTable.DeployCommand(location, timeout);
    }
    #endregion WaitForConnected
    #region OpenCloseService
    public void OpenService()
    {
      serviceManager.Open();
    }
    /// <summary>
    /// Input timeout is switched for both sides together, the subscribers and the client table;
    /// EnableInputTimoutAfterDelay undoes both.
    /// </summary>
    public void DisableInputTimout()
    {
      subscriberManager.DisableInputTimeout();
      clientTable.DeploySymbol();
    }
    public void EnableInputTimoutAfterDelay()
    {
      subscriberManager.EnableInputTimeoutAfterDelay();
      clientTable.DetachAction();
    }
    #endregion OpenCloseService
    #region ISupportsAssignerClient
    bool ISupportsAssignerClient.ReassignToService(ServerLocation location)
    {
      return clientTable.UpdateStub(location);
    }
    bool ISupportsAssignerClient.WaitForProxyFunctionsToConnect(ServerLocation location, int timeout)
    {
      return clientTable.ReplacePage(location, timeout);
    }
    void ISupportsAssignerClient.ClearAllProxyFuncControlHandles(ServerLocation location, bool flag)
    {
      clientTable.InsertEmulator(location, flag);
    }
    /// <summary>
    /// Handles each element in order; display, prepare and expired-handle elements are queued and
    /// later handled on the queue's handler, while new-function notices go to clientTable at once,
    /// on the caller's thread. Element types matching none of these are skipped. An exception stops
    /// the rest of the batch, but elements already queued stay queued.
    /// </summary>
    public void HandleBatchDisplay(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, AssignerBatchSend batch)
    {
      try
      {
        foreach (var batchElem in batch.Batch)
        {
          if (batchElem is ReturnProxyDisplayBatchElem || batchElem is ReturnProxyPrepareAndControlInfoBatchElem || batchElem is ReturnExpiredFunctionHandleBatchElem)
          {
            // Pooled wrapper; HandleProxyPrepareDisplay frees it once handled, or passes it on for
            // expired handles.
            var handler = ProxyPrepareDisplayData.MemoryPool.Get();
            handler.ClientsIdeaOfServerLocation = clientsIdeaOfServerLocation;
            handler.Elem = batchElem;
            proxyPrepareDisplayQueue.Enqueue(handler);
          }
          else if (batchElem is ReturnNewFunctionAddedElem)
          {
            var addFunctionElem = batchElem as ReturnNewFunctionAddedElem;
            clientTable.FormatStream(clientsIdeaOfServerLocation, addFunctionElem.FunctionId);

          }
        }

      }
      catch (Exception ex)
      {
        trace.TraceEvent(TraceEventType.Error, 0, "ReturnBatch failed with {0}", ex);
      }
    }
    void ISupportsAssignerClient.InjectProxyAllDisplayMessage(ServerLocation location, int instanceId, MsgEventArgs message)
    {
      clientTable.IncreaseProject(location, instanceId, message);
    }
    void ISupportsAssignerClient.InjectProxyDisplayMessage(ServerLocation location, int instanceId, MsgEventArgs message)
    {
      clientTable.CopyCondition(location, instanceId, message);
    }
    #endregion ISupportsAssignerClient
    #region Callbacks
    /// <summary>
    /// Runs for each queued item. For display and prepare elements the element's SequenceNo is
    /// first copied onto its args, so the cast to AssignerArgs must succeed, or the item falls into
    /// the catch. Assignment elements become a local AssignById call using the element's function
    /// location. If the flag is off, an exception is logged and swallowed.
    /// </summary>
    void HandleProxyPrepareDisplay(ProxyPrepareDisplayData data)
    {
      try
      {
        if (data.Elem is ReturnProxyDisplayBatchElem returnDisplayElem)
        {
          ((AssignerArgs)returnDisplayElem.Display).SequenceNo = returnDisplayElem.SequenceNo;
          clientTable.ConnectPath(data.ClientsIdeaOfServerLocation, returnDisplayElem.FunctionHandle, returnDisplayElem.Display);
          data.Free();
        }
        else if (data.Elem is ReturnProxyPrepareAndControlInfoBatchElem returnElem)
        {
          ((AssignerArgs)returnElem.Prepare).SequenceNo = returnElem.SequenceNo;
          clientTable.SearchVector(data.ClientsIdeaOfServerLocation, returnElem.FunctionHandle, returnElem.ControlHandle, returnElem.Prepare);
          data.Free();
        }
        else if (data.Elem is MakeAssignmentBatchElem makeAssignmentElem)
        {
          var ctlId = makeAssignmentElem.ControlId;
          var fnId = makeAssignmentElem.FunctionId;
          // The location is kept on a NetworkFunctionId so the assignment path can route the
          // function to its server rather than treating it as local.
          var fnLocation = new AssignerFunctionLocation?(makeAssignmentElem.FunctionLocation);
          var functionId = new NetworkFunctionId(fnId, null, null, null, null, fnLocation);
          AssignById(ctlId, functionId);
          // Recorded only after AssignById returns without throwing.
          subscriberManager.SetAssignmentMade();
          data.Free();
        }
        else if (data.Elem is ReturnExpiredFunctionHandleBatchElem)
        {
          // The whole pooled object, not just its element, goes to clientTable, and it is not
          // freed in this method.
          clientTable.ToggleDirectory(data);
        }
        else
        {
          trace.TraceEvent(TraceEventType.Error, 0, "ProxyPrepareDisplayAction: Unexpected item {0}", data.Elem);

        }
      }
      catch (Exception comments)
      {
        trace.TraceEvent(TraceEventType.Error, 0, "ProxyPrepareDisplayAction: Error handling proxy prepare/display {0}", comments);
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
        {
          throw;
        }
      }
    }
    #endregion Callbacks
    #region Constructor
    protected ConnectedAssigner(ServerLocation serverLocation, ComponentType componentType, HostNetworkInfo netInfo, int controlDictionarySize, int functionDictionarySize, IAssignerLatencyManager latencyManager = null, bool startServer = false
                                   , bool serverHasTcpEndpoint = false, bool createSyncContextForServer = true, IEnumerable<ClientCreationInfo> clientInfo = null)
      : base(controlDictionarySize, functionDictionarySize, latencyManager, false)
    {
      this.componentType = componentType;
      this.serverLocation = serverLocation;

      clientTable = new ActionTable(CmdLevel);


      if (clientInfo != null)
      {
        // OrderBy puts false before true and is stable, so entries whose ServerLocation is the
        // default come first; for example [A, default, B] is created as [default, A, B].
        foreach (var info in clientInfo.OrderBy(c => c.ServerLocation != default(ServerLocation)))
        {
          if (clientTable.QuoteActivity(info.ServerLocation) == null)
          {
            CreateClient(info, netInfo);
          }
          else
          {
            trace.TraceEvent(TraceEventType.Error, 0, "Cannot create a duplicate client for {0}", info.ServerLocation);
          }
        }
      }

      // A failure here leaves serviceManager and service null and does not stop construction.
      try
      {
        if (startServer)
        {
          serviceManager = new AssignerServiceManager(this, componentType, serverHasTcpEndpoint, createSyncContextForServer);
          service = serviceManager.Service;
        }
      }
      catch (Exception comments)
      {
        trace.TraceEvent(TraceEventType.Error, 0, "Failed to start assigner service {0}", comments);
      }
      CreateProxyPrepareDisplayQueue();

      // Created last; the ISupportsAssignerService members forward to it, so they depend on it
      // existing.
      subscriberManager = new AssignerSubscriberManager(this, CmdLevel);
    }
    #endregion Constructor

    #region Private Helper Methods
    private void CreateProxyPrepareDisplayQueue()
    {
      proxyPrepareDisplayQueue = new PcDataQueue<ProxyPrepareDisplayData>("Assigner Handle Proxy Prepare/Display", trace, HandleProxyPrepareDisplay, ThreadPriority.Normal);
    }
    #endregion Private Helper Methods

    #region Accessors for on boundries
    /// <summary>
    /// Resolves in order: a missing location or Here means local; the NoFunction hash yields
    /// NoFunction; an untranslatable location yields null; this server's own location is local; any
    /// other server goes through clientTable. The NoFunction check is reached only for non-local
    /// locations.
    /// </summary>
    protected override AssignableFunction FindFunction(FunctionId functionId)
    {
      AssignerFunctionLocation fnLocation = (functionId as NetworkFunctionId)?.Location ?? AssignerFunctionLocation.Here;
      if (fnLocation == AssignerFunctionLocation.Here)
      {
        return ((IAssignerInternals)this).FindFunctionLocally(functionId);
      }
      if (functionId.HashU64 == NoFunction.Id.HashU64)
      {
        return NoFunction;
      }
      ServerLocation srvrLoc = default(ServerLocation);
      if (!ServerLocationHelper.ToServerLocation(fnLocation, out srvrLoc))
      {
        trace.TraceEvent(TraceEventType.Error, 0, "FindFunction: cannot translate function location {0} to a server location.", fnLocation);
        return null;
      }
      if (srvrLoc == serverLocation)
      {
        return ((IAssignerInternals)this).FindFunctionLocally(functionId);
      }

      return clientTable.CheckEmulator(functionId, fnLocation, srvrLoc);
    }
    internal AssignableFunction FindFunctionForClient(FunctionId functionId)
    {
      return FindFunction(functionId);
    }
    #endregion Accessors for on boundries
    #region Interface Implementations
    /// <summary>
    /// A control on another server sends the whole assignment to that server through clientTable
    /// and nothing is assigned locally; a control here or on this server is assigned by the base
    /// class. Because the early returns are inside try, the finally block records metrics on every
    /// path, including rejected ones.
    /// </summary>
    protected override void AssignByIdOrByReference(ControlId controlId, FunctionId functionId, AssignableControl control = null, AssignableFunction function = null)
    {
      AssignerControlLocation ctlLocation = (controlId as NetworkControlId)?.Location ?? AssignerControlLocation.Here;
      AssignerFunctionLocation fnLocation = (functionId as NetworkFunctionId)?.Location ?? AssignerFunctionLocation.Here;
      long beginAssignTime = Stopwatch.GetTimestamp();
      ServerLocation ctlServerLocation = default(ServerLocation);
      try
      {
        // A function location of zero is rejected as unknown and nothing is assigned.
        if (fnLocation == 0)
        {
          trace.TraceEvent(TraceEventType.Error, 0, "AssignById: unknown control and/or function location assigning [{0} {1}] -> [{2} {3}]", functionId, fnLocation, controlId, ctlLocation);
          return;
        }
        if (ctlLocation != AssignerControlLocation.Here)
        {
          if (ServerLocationHelper.ToServerLocation(ctlLocation, out ctlServerLocation))
          {
            if (ctlServerLocation != serverLocation)
            {
              AssignerFunctionLocation fnLoc = fnLocation;
              // A function that is Here must be named by this server's location before it is sent,
              // so the remote side can find it; if that mapping fails it is logged and the
              // assignment is still sent with Here.
              if (fnLocation == AssignerFunctionLocation.Here && !ServerLocationHelper.ToAssignerFunctionLocation(serverLocation, out fnLoc))
              {
                trace.TraceEvent(TraceEventType.Error, 0, "AssignById: failed to map server location {0} to function location.", serverLocation);
              }
              clientTable.DisconnectFunction(ctlServerLocation, new ControlId(controlId), new FunctionId(functionId), fnLoc);
              return;
            }
          }
          else
          {
            trace.TraceEvent(TraceEventType.Error, 0, "AssignById: failed to translate control location {0} to server location.", ctlLocation);
            return;
          }
        }
        // The control is local at this point, so a function meant to be at the control's location
        // is rewritten as a local one before the base class resolves it.
        if (fnLocation == AssignerFunctionLocation.UseFunctionAtControlLocation)
        {
          var fn = functionId;
          var fnLoc = new AssignerFunctionLocation?(AssignerFunctionLocation.Here);
          functionId = new NetworkFunctionId(fn, null, null, null, null, fnLoc) ;
        }
        base.AssignByIdOrByReference(controlId, functionId, control, function);
      }
      catch (Exception comments)
      {
        trace.TraceEvent(TraceEventType.Error, 0, "AssignById FAILED assigning Function:[{0} {1}] -> Control:[{2} {3}]", functionId, fnLocation, controlId, ctlLocation);
        trace.TraceEvent(TraceEventType.Error, 0, "{0}", comments);
        // Without this flag the failure is only logged and the caller sees a normal return.
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
        {
          throw;
        }
      }
      finally
      {
        RecordAssignMetrics(beginAssignTime);
      }
    }
    internal void ReportStatusMessage(MsgEventArgs message)
    {
      base.ReportStatus(message);
    }
    #endregion Interface Implementations
    #region Callback Methods
    internal void EnqueueProxyPrepareDisplay(ProxyPrepareDisplayData data)
    {
      proxyPrepareDisplayQueue.Enqueue(data);
    }
    #endregion Callback Methods

    #region public interface methods   
    /// <summary>
    /// The serverLocation parameter hides the field of the same name, so the argument, not this
    /// assigner's own location, is passed on.
    /// </summary>
    public void RemakeRemoteAssignmentsForLocation(ServerLocation serverLocation)
    {
      clientTable.DisposeStream(serverLocation);
    }
    #endregion public interface methods

    #region ISupportsAssignerServiceClient
    /// <summary>
    /// Each ISupportsAssignerService member in this region forwards its call unchanged to
    /// subscriberManager.
    /// </summary>
    void AssignerService.ISupportsAssignerService.AddSubscriberInstance(AssignerServiceSubscriberInfo info)
    {
      ((AssignerService.ISupportsAssignerService)subscriberManager).AddSubscriberInstance(info);
    }
    void AssignerService.ISupportsAssignerService.RemoveSubscriberInstance(int instanceId)
    {
      ((AssignerService.ISupportsAssignerService)subscriberManager).RemoveSubscriberInstance(instanceId);
    }
    int AssignerService.ISupportsAssignerService.CreateProxyControl(int instanceId, int handle, FunctionId functionId)
    {
      return ((AssignerService.ISupportsAssignerService)subscriberManager).CreateProxyControl(instanceId, handle, functionId);
    }
    void AssignerService.ISupportsAssignerService.ExpireProxyControl(int instanceId, int controlHandle, int functionHandle, FunctionId functionId)
    {
      ((AssignerService.ISupportsAssignerService)subscriberManager).ExpireProxyControl(instanceId, controlHandle, functionHandle, functionId);
    }
    void AssignerService.ISupportsAssignerService.HandleBatchInput(int instanceId, AssignerBatchSend batch)
    {
      ((AssignerService.ISupportsAssignerService)subscriberManager).HandleBatchInput(instanceId, batch);
    }
    void AssignerService.ISupportsAssignerService.MakeAssignmentForClient(int instanceId, ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
    {
      ((AssignerService.ISupportsAssignerService)subscriberManager).MakeAssignmentForClient(instanceId, controlId, functionId, functionLocation);
    }
    void AssignerService.ISupportsAssignerService.SendStatusMessage(MsgEventArgs message)
    {
      ((AssignerService.ISupportsAssignerService)subscriberManager).SendStatusMessage(message);
    }
    #endregion ISupportsAssignerServiceClient

    #region Commands       
    protected override void StatsCmd()
    {
      base.StatsCmd();
      Console.WriteLine("  Number of servers connected [{0}]", clientTable.AddTemplate());
      Console.WriteLine("  Number of clients [{0}]", subscriberManager.NumSubscribers());
    }
    #endregion Commands

  }
}
