/*
 * Builds ConMon clients that share the DAPI environment and one trace source. Each client gets
 * thread and vendor-message settings, plus a fresh keepalive environment. Callers pass a factory
 * that receives the trace source and returns the client config.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using DevicesStatusUpdateHandler = PRIRORA.DanteDotNet.Routing.DevicesStatusUpdateHandler;

namespace PRIRORA.TempestDante
	{
	internal sealed class QueueTableConditionSet
		{
		public QueueTableConditionSet()
			{
			}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.ConMonClient", SourceLevels.Information) ;

		/// <summary>
		/// The thread is background, so it does not keep the process alive. It is registered with
		/// ThreadManager and returned unstarted.
		/// </summary>
		private static Thread CreateProcessingThread(string name, ThreadStart start)
			{
			var thread = new Thread(start){Name = name, IsBackground = true, Priority = ThreadPriority.AboveNormal} ;
			ThreadManager.Add(thread) ;
			return thread ;
			}

		internal static KeepaliveEnvironment DeleteStore()
			{
			// Each call creates a new keepalive environment with its own normal-priority queue,
			// and keepalive updates are posted to that queue's EnqueueTask.
			return new KeepaliveEnvironment(new SeverityTraceSource("TempestDante.KeepaliveEnvironment", SourceLevels.Information), new KeepaliveUpdateHandler(new PcQueue("TempestDante KeepAlive updates handler queue" , trace, ThreadPriority.Normal).EnqueueTask)) ;
			}

		public Client AttachDialog(Func<SeverityTraceSource, ClientConfig> createConfig)
			{
			// The config is disposed as soon as this method returns, after the Client constructor
			// has run.
			using (var clientConfig = createConfig(trace))
				{
				return new Client(clientConfig, DapiEnvironmentAccessor.Instance.DapiEnvironment) { BuildProcessingThread = CreateProcessingThread, StartedProcessingInLineCallback = () => ThreadManager.Add(), VendorMessageHandlers = VendorMessageHandlerCollection.Instance, FenrovoVendorMessagesHandler = new DevicesStatusUpdateHandler(trace), KeepaliveEnvironment = DeleteStore(), } ;
				}
			}
		}
	}
