/*
 * Shared part that sets up Dante ConMon status monitoring once a client is registered.
 * RegisterReference always asks the client's messaging configuration to accept inbound status
 * messages, and for a heavyweight controller only it also adds a global subscription to the status
 * channel. Each request carries a static callback, created on first use and then reused, that logs
 * whether the request succeeded. A request the client refuses to submit is logged as an error at
 * once.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.IODevice;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PrivateConMonClient = PRIRORA.DanteDotNet.ConMon.Client;


namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Encapsulating Dante Monitored Device status management.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(DeploymentAttributeBuilderType))]
	[Export]
	internal sealed class ServerBuilderType
		: DeploymentAttributeBuilderType
	{
		readonly bool nextWrapper;

		[ImportingConstructor]
		ServerBuilderType(
			[Import(AllowDefault = true)]
			ISpecifiesEnvironmentConfiguration parentName)
		{
			// Heavyweight mode needs both an imported configuration and its HeavyweightController
			// flag; if the import is missing, the value is false.
			nextWrapper = (null != parentName) && (parentName.HeavyweightController);
		}

		static void ViewGroup(PrivateConMonClient parentName)
		{
			ClientMessagingConfiguration d = parentName.MessagingConfiguration;
			MonitoringMessageRequest c = new MonitoringMessageRequest
				(ChannelType.Status, ChannelDirection.ToClient,true);
			// e and c refer to the same request object, so the callback set through e is the one
			// submitted with c.
			MonitoringMessageRequest e = c;
			if ((null) == containerSet)
			{
				containerSet =
					new RequestCallback<MonitoringMessageRequest>(EditProcess);
			}
			e.Callback = containerSet;

			// This check reports only a failure to submit; the outcome of the request itself is
			// logged by the callback.
			if (false == d.RequestReceiveMonitoringMessages(c))
			{
				Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Error, 0,
					"Failed to submit request to allow inbound status monitoring of Dante IO devices.");
			}
		}
		static void DetachContext(PrivateConMonClient parentName)
		{
			GlobalSubscriber d = parentName.GlobalSubscriber;
			GlobalSubscriptionRequest c = new GlobalSubscriptionRequest
				(ChannelType.Status);
			GlobalSubscriptionRequest e = c;
			if ((null) == previousNode)
			{
				previousNode =
					new RequestCallback<GlobalSubscriptionRequest>(UncheckGroup);
			}
			
			e.Callback = previousNode;

			if (false == d.GlobalSubscribe(c))
			{
				Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Error, 0,
					"Failed to submit request to configure a global subscription to the Dante ConMon status channel.");
			}
		}

		public bool UncheckDisk
		{
			get
			{
				return nextWrapper;
			}
		}
		void DeploymentAttributeBuilderType.RegisterReference(PrivateConMonClient parentName)
		{
			ViewGroup(parentName);
			// The global subscription is skipped unless the constructor found a heavyweight
			// controller configuration.
			if (UncheckDisk)
			{
				DetachContext(parentName);
			}
		}

		/// <summary>
		/// Because the field is static, every request made by any ServerBuilderType shares one
		/// delegate instance.
		/// </summary>
		static RequestCallback<MonitoringMessageRequest> containerSet;
		private static void EditProcess(MonitoringMessageRequest parentName)
		{
			if (parentName.WasSuccessful)
			{
				Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Information, 0,
					"Successfully allowed inbound status monitoring of Dante IO devices.");
			}
			else
			{
				Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Error, 0,
					"Failed to allow inbound status monitoring of Dante IO devices: {0}.",
					parentName.ErrorString);
			}
		}

		static RequestCallback<GlobalSubscriptionRequest> previousNode;
		private static void UncheckGroup(GlobalSubscriptionRequest parentName)
		{
			if (parentName.WasSuccessful)
			{
				Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Information, 0,
					"Successfully configured a global subscription to the Dante ConMon status channel.");
			}
			else
			{
				Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Error, 0,
					"Failed to configure a global subscription to the Dante ConMon status channel: {0}.",
					parentName.ErrorString);
			}
		}
	}
}
