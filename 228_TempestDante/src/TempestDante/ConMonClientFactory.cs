/*
 * Builds fully wired ConMon clients. CreateClient gets a configuration from the caller's delegate,
 * passing it this class's trace source. It then creates the client with the shared DAPI
 * environment and attaches a thread builder, vendor message handlers, a device-status handler and
 * a new keepalive environment. The configuration is disposed once the client has been built.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
    sealed class ConMonClientFactory
    {
        #region Constants

        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("TempestDante.ConMonClient", SourceLevels.Information);

        #endregion

        /// <summary>
        /// The thread is returned unstarted. It is a background thread, so it does not keep the
        /// process alive, it runs above normal priority, and it is registered with ThreadManager
        /// before being returned.
        /// </summary>
        private static Thread CreateProcessingThread(string threadName, ThreadStart threadStart)
        {
            var returnThread = new Thread(threadStart) { Name = threadName, IsBackground = true, Priority = ThreadPriority.AboveNormal };
            ThreadManager.Add(returnThread);
            return returnThread;
        }

        internal static KeepaliveEnvironment CreateKeepaliveEnvironment()
        {
            // Each call creates its own PcQueue at normal priority, and the keepalive handler is
            // given that queue's EnqueueTask, so every keepalive update is handed to the queue.
            return new KeepaliveEnvironment(
                       new SeverityTraceSource("TempestDante.KeepaliveEnvironment", SourceLevels.Information),
                       new KeepaliveUpdateHandler(
                           new PcQueue("TempestDante KeepAlive updates handler queue", _trace, ThreadPriority.Normal).EnqueueTask)
                       );
        }
        #region CreateClient

        /// <summary>
        /// Create a ConMon client.
        /// </summary>
        /// <param name="createClientConfig">Builds the client configuration from a trace source.</param>
        /// <returns>A Con Mon Client.</returns>
        public Client CreateClient(Func<SeverityTraceSource, ClientConfig> createClientConfig)
        {
            // The using block disposes the configuration when the method returns the client, so
            // the client must not rely on it staying undisposed.
            using (var clientConfig = createClientConfig(_trace))
            {
                var client = new Client(clientConfig, DapiEnvironmentAccessor.Instance.DapiEnvironment)
                {
                    BuildProcessingThread = CreateProcessingThread,
                    StartedProcessingInLineCallback = () => ThreadManager.Add(),
                    VendorMessageHandlers = VendorMessageHandlerCollection.Instance,
                };
                ((SolteRen.ConMon.Client)client).FenrovoVendorMessagesHandler = new DevicesStatusUpdateHandler(_trace);
                // The keepalive environment is set after construction, and each client gets its
                // own environment and queue.
                client.KeepaliveEnvironment = CreateKeepaliveEnvironment();
                return client;
            }
        }
        #endregion
    }
}
