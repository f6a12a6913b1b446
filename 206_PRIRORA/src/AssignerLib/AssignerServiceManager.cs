/*
 * Builds and configures the hosting of an assigner's service endpoint. The constructor creates the
 * service object, stores it on the assigner, and wraps it in a managed host. That host always has
 * a named-pipe binding and gets a TCP binding only on request. Protobuf serialization is attached,
 * and an optional dedicated synchronisation context can be supplied. Open must be called
 * afterwards to start listening.
 */
using System.Collections.Generic;

using PRIRORA.AssignerService;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System;

namespace PRIRORA.AssignerLib
{
	public class AssignerServiceManager
	{
        private readonly SplitSingletonManagedService<IAssignerService> m_Service;

        public AssignerServiceManager(Assigner assigner, ComponentType componentType, bool createTcpEndpoint = false, bool createSyncronisationContext = false)
        {
            AssignerSyncronisationContext syncronisationContext = null;
            if (createSyncronisationContext)
            {
                syncronisationContext = new AssignerSyncronisationContext(string.Format("WCF service thread on \"{0}\"", componentType));
            }
            try
            {
                // The service is stored on the assigner first, so the hosted instance is the same
                // object the assigner holds.
                assigner.Service = new AssignerService.AssignerService(assigner, componentType);

                List<System.ServiceModel.Channels.Binding> bindings = new List<System.ServiceModel.Channels.Binding> { DefaultBindings.MakeLargeMessageNetPipeBinding() };
                if (createTcpEndpoint)
                {
                    bindings.Add(DefaultBindings.MakeLargeMessageTcpBinding());
                }
                m_Service = new SplitSingletonManagedService<IAssignerService>(assigner.Service, bindings, syncronisationContext);

                (m_Service).IncludeExceptionDetailsInFaults();

                AddProtoBufBehaviour();
            }
            catch (Exception e)
            {
                s_TraceError.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to create AssignerService: {0}.", e);
                // The context is disposed here only when the host was never created to receive it.
                if (m_Service == null && syncronisationContext != null)
                {
                    syncronisationContext.Dispose();
                }
                // Unless process policy makes unhandled exceptions fatal, the failure is only
                // logged and construction still completes.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        private static readonly SeverityTraceSource s_TraceError =
            new SeverityTraceSource("AssignerServiceManager", System.Diagnostics.SourceLevels.Warning);

        public void Open()
		{
			m_Service.OpenService();
		}

		private void AddProtoBufBehaviour()
		{
			// Extra types are added to the protobuf model before the protobuf endpoint behaviour
			// is attached.
			Singleton<ProtoBufTypeModelUtils>.Instance.IncludeExtraTypesInModel();
			m_Service.AddOptionalEndpointBehaviour(new ProtoBuf.ServiceModel.ProtoEndpointBehavior());
		}
	}
}
