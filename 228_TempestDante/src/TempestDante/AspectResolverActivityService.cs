/*
 * Builds ConMon clients that share one environment and one set of vendor message handlers, both
 * taken from MEF imports. CloseStub asks the caller's factory for a config, passing it the class
 * trace source, and creates the client from that config and the environment. It then sets the
 * client's thread builder, its inline-processing callback, its handlers and a new keepalive
 * environment. Worker threads it makes are named, run in the background at above-normal priority,
 * and are registered with ThreadManager.
 */
namespace PRIRORA.TempestDante
{
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// Shared creation policy means MEF hands this single instance to every importer, so all
    /// clients get the same handler collection.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class AspectResolverActivityService
    {
        private readonly PRIRORA.DanteDotNet.Environment environment;

        private readonly VendorMessageHandlerCollection vendorMessageHandlers;

        [ImportingConstructor]
        private AspectResolverActivityService(
            EnvironmentAccessor environmentAccessor,
            VendorMessageHandlerCollection vendorMessageHandlers)
        {
            this.environment = environmentAccessor.Environment;
            this.vendorMessageHandlers = vendorMessageHandlers;
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.ConMonClient", SourceLevels.Information);

        private static Thread BuildProcessingThread(string name, ThreadStart start)
        {

            // Background threads do not keep the process alive once foreground threads have ended.
            Thread thread = new Thread(start) { Name = name, IsBackground = true, Priority = ThreadPriority.AboveNormal };

            ThreadManager.Add(thread);

            return thread;
        }

        internal static KeepaliveEnvironment IncreaseAction()
        {
            // Each call builds a new queue, so keepalive updates are handled by enqueuing tasks
            // that run separately for each keepalive environment.
            return new KeepaliveEnvironment(
                new SeverityTraceSource("TempestDante.KeepaliveEnvironment"),
                new KeepaliveUpdateHandler(
                    new PcQueue("TempestDante KeepAlive updates handler queue", traceSource).EnqueueTask));
        }

        public Client CloseStub(Func<SeverityTraceSource, ClientConfig> configFactory)
        {
            // The config is disposed as the method returns, so it only lives through the client's
            // construction and setup below.
            using (var config = configFactory(AspectResolverActivityService.traceSource))
            {
                var client = new Client(config, environment)
                {
                    BuildProcessingThread = BuildProcessingThread,
                    StartedProcessingInLineCallback = () => ThreadManager.Add()
                };

                client.VendorMessageHandlers = vendorMessageHandlers;

                ((SolteRen.ConMon.Client)client).FenrovoVendorMessagesHandler = new DevicesStatusUpdateHandler(AspectResolverActivityService.traceSource);
                // Every client gets its own keepalive environment and update queue.
                client.KeepaliveEnvironment = IncreaseAction();

                return client;
            }
        }
    }
}
