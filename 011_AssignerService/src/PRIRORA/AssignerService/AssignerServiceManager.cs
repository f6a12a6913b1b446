using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel.Channels;
using PRIRORA.AssignerInterface;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerService
{
  /// <summary>Manager for the AssignerService.</summary>
  public class AssignerServiceManager
  {

    #region Creation/Destruction

    /// <summary>
    /// Constructor.  Creates the service (but doesn't open it).
    /// </summary>
    /// <param name="assigner">The assigner supporting the service.</param>
    /// <param name="createTcpEndpoint">Create a net.tcp endpoint as well.</param>
    /// <param name="componentType">The component type</param>
    /// <param name="createSyncronisationContext">Create the assigner syncronisation context if true (u/i)</param>
    public AssignerServiceManager(ISupportsAssignerService assigner, ComponentType componentType, bool createTcpEndpoint = false, bool createSyncronisationContext = false)
    {
      // The context stays null unless requested, and null is passed straight to the managed
      // service.
      AssignerSyncronisationContext assignerSyncronisationContext = null;
      if (createSyncronisationContext)
        assignerSyncronisationContext =
          new AssignerSyncronisationContext(string.Format("WCF service thread on \"{0}\"", componentType));

      try
      {
        // If any step here throws and the process is not set to terminate, the constructor returns
        // with _service and _serviceManager possibly null, so Open will then throw.
        _service = new AssignerService(assigner, componentType);

        // build the bindings
        List<Binding> bindings = new List<Binding>(new Binding[] { DefaultBindings.MakeLargeMessageNetPipeBinding() });
        // The named-pipe binding is always present; TCP is only added on request, so local clients
        // work either way.
        if (createTcpEndpoint)
          bindings.Add(DefaultBindings.MakeLargeMessageTcpBinding());

        _serviceManager = new SplitSingletonManagedService<IAssignerService>(_service, bindings, assignerSyncronisationContext);
        _serviceManager.IncludeExceptionDetailsInFaults();

        // Must run after _serviceManager exists, because it adds an endpoint behaviour to it.
        CleanAspect();
      }
      catch (Exception e)
      {
        _trace.TraceEvent(TraceEventType.Error, 0, "Failed to create AssignerService: {0}.", e);
        if (_serviceManager == null)
          assignerSyncronisationContext?.Dispose();
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          throw;
        // else continue
      }
    }
    #endregion


    #region Properties

    /// <summary>
    /// The service itself.
    /// </summary>
    public AssignerService Service => _service;

    /// <summary>
    /// Open the ManagedServices.
    /// </summary>
    public void Open()
    {
      _serviceManager.OpenService();
    }
    #endregion


    private void CleanAspect()
    {
      // Extra types are registered in the protobuf model before the protobuf endpoint behaviour is
      // attached, so serialisation can see them.
      Singleton<ProtoBufTypeModelUtils>.Instance.IncludeExtraTypesInModel();

      _serviceManager.AddOptionalEndpointBehaviour(new ProtoBuf.ServiceModel.ProtoEndpointBehavior());
    }
    // ReSharper disable once InconsistentNaming
    static readonly SeverityTraceSource _trace = new SeverityTraceSource("AssignerServiceManager", SourceLevels.Warning);


    #region Fields
    private readonly AssignerService _service;
    private readonly SplitSingletonManagedService<IAssignerService> _serviceManager;
    #endregion
  }
}
