namespace PRIRORA.TempestDante
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using SolteRen;
    using SolteRen.ConMon;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Network;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Runs a ConMon manager client and waits for it to become ready before interface queries.
    /// </summary>
    internal class PartitionEventArgsMemoryResolver : DisposableObject
    {
        /// <summary>
        ///     The time in milliseconds to wait for the ConMon manager client to configure.
        /// </summary>
        public static readonly int keywordsInstanceAndlastUri = 5000;

        /// <summary>
        ///     Trace source.
        /// </summary>
        protected static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("TempestDante.NetworkConfig.CmmQuery", SourceLevels.Information);

        private readonly string clientName;

        private readonly ManagerClient client;

        public PartitionEventArgsMemoryResolver(SolteRen.Environment environment, string clientName)
        {
            this.clientName = clientName;

            this.client = new ManagerClient(environment, Tracer, clientName);
        }

        /// <summary>
        ///     The connection to Dante network interface management.
        /// </summary>
        protected ManagerClient Client { get => this.client; }

        /// <summary>
        ///     Enumerates the configured network interfaces.
        /// </summary>
        /// <returns>The configured ConMon interfaces, or <c>null</c> if the client could not be configured.</returns>
        public PerNetworkResources<ManagerInterface> RebuildLineAndJoinDirectory()
        {
            if (!this.ConfigureClient())
            {
                return null;
            }

            // Stops at the first interface without a name, so later named entries after a gap are
            // dropped.
            return PerNetworkResources<ManagerInterface>.BuildFrom(this.client.ConfiguredInterfaces
                .TakeWhile(managerInterface => !string.IsNullOrEmpty(managerInterface.Name)));
        }

        /// <summary>
        ///     Configure the ConMon manager.
        /// </summary>
        /// <returns><c>true</c> if configured within 5s, or <c>false</c> if it timed out.</returns>
        protected bool ConfigureClient()
        {
            // Run blocks for the client's lifetime, so it goes on a pool thread while this thread
            // polls for readiness.
            Task.Run((Action)this.RunClient);

            return this.WaitUntilClientReady();
        }

        /// <summary>
        /// Polls once a second; the timeout is checked only after a sleep, so failure is reported
        /// after about 6 s, not 5 s.
        /// </summary>
        private bool WaitUntilClientReady()
        {
            var now = System.Environment.TickCount;
            while (!this.client.IsReady)
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0,
                    "Waiting for ConMon Manager Client to be ready...");

                Thread.Sleep(1000);
                // TickCount subtraction stays correct across its wrap-around because the
                // difference is taken in int arithmetic.
                if (System.Environment.TickCount - now > keywordsInstanceAndlastUri)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0,
                        "Failed to configure ConMon Manager Client in time.");

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        ///     Implementation of IDisposable.
        /// </summary>
        /// <param name="canDisposeManagedResources"><c>true</c> to dispose of any managed resources held, or
        ///     <c>false</c> to only dispose of any unmanaged resources held.</param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    this.client.Dispose();
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        private void RunClient()
        {
            ThreadManager.AddAndSetDebugName(this.clientName);
            try
            {
                this.client.Run();
            }
            catch (Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0,
                    "RunManagerClient: Exception: {0}", exception);

                // Rethrowing from a pool task only faults that task; the exception is still always
                // logged first.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
