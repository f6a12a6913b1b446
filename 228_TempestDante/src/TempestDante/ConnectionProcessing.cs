/*
 * Builds ConMon clients from a configuration made by a caller-supplied function, which is handed
 * this class's trace source. The client is then given a thread factory, an in-line start callback,
 * the shared vendor message handler collection, a device status handler and a keepalive
 * environment before it is returned. The configuration lives only inside the using block, so it is
 * disposed once the client has been built from it. Threads made for the client are background
 * threads at above-normal priority, and each is registered with ThreadManager.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.DanteDotNet;
using SolteRen.ConMon;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PacketQueue = PRIRORA.UtilsLib.PcQueue;
using ConMonClient = PRIRORA.DanteDotNet.ConMon.Client;
using ConMonClientConfig = PRIRORA.DanteDotNet.ConMon.ClientConfig;

namespace PRIRORA.TempestDante
{
    internal sealed class ConnectionProcessing
    {
        public ConnectionProcessing()
        {
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.ConMonClient", SourceLevels.Information);


        /// <summary>
        /// Passed to the client as its thread factory. The thread is returned unstarted. Because it
        /// is a background thread, it does not keep the process alive.
        /// </summary>
        static Thread BuildProcessingThread(string name, ThreadStart work)
        {
            var thread = new Thread(work)
            {
                Name = name,
                IsBackground = true,
                Priority = ThreadPriority.AboveNormal
            };
            ThreadManager.Add(thread);
            return thread;
        }//BuildProcessingThread


        /// <summary>
        /// Each call makes a new queue, and keepalive updates reach the environment through that
        /// queue's EnqueueTask.
        /// </summary>
        internal static KeepaliveEnvironment BuildKeepaliveEnvironment()
        {
            var queue = new PacketQueue("TempestDante KeepAlive updates handler queue", trace, ThreadPriority.Normal);
            return new KeepaliveEnvironment(
                new SeverityTraceSource("TempestDante.KeepaliveEnvironment", SourceLevels.Information),
                queue.EnqueueTask
            );
        }//BuildKeepaliveEnvironment


        /// <summary>
        /// create an instance of a ConMonClient and wire up any event handlers
        /// </summary>
        ///
        public ConMonClient BuildConmonClient(Func<SeverityTraceSource, ConMonClientConfig> activation)
        {
            ConMonClientConfig config;
            // The using block disposes the configuration even though the method returns from
            // inside it. The client must be fully built from the configuration before the return.
            using (config = activation(trace))
            {
                // The object initializer sets both processing hooks as soon as the constructor
                // finishes, before any other wiring.
                var client =
                    new ConMonClient(
                        config,
                        DapiEnvironmentAccessor.Instance.DapiEnvironment
                    )
                    {
                        BuildProcessingThread = BuildProcessingThread,
                        StartedProcessingInLineCallback = () => ThreadManager.Add()
                    };
                // Attach a router for managing the VendorMessages.
                client.VendorMessageHandlers = VendorMessageHandlerCollection.Instance;

                // Attach a callback for Dante routing device errors:
                ((SolteRen.ConMon.Client)client).FenrovoVendorMessagesHandler
                    = new DevicesStatusUpdateHandler(trace);

                // We need to handle keepalives
                client.KeepaliveEnvironment = BuildKeepaliveEnvironment();

                return client;
            }
        }//BuildConmonClient
    }//ConnectionProcessing
}//TempestDante
