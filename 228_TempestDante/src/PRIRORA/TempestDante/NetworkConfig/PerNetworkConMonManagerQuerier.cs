/*
 * Wraps a CMM ManagerClient to read or change the interfaces CMM uses. Each instance owns one
 * client. StartClient runs the client's Run method on a thread-pool task and then polls IsReady on
 * the calling thread until it is ready or a timeout passes. After that, the base class reads the
 * configured interfaces, and the sealed subclass asks CMM to activate the interfaces in a
 * NicsSpecification and returns the matching available interfaces. Disposing an instance disposes
 * its client, and the callers shown create each instance in a using block.
 */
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

namespace PRIRORA.TempestDante.NetworkConfig
{
    /// <summary>
    ///     Queries the currently configured set of interfaces on CMM for the specified application name.
    /// </summary>
    /// 
    internal class ConMonManagerQuerier : DisposableObject
    {
        /// <summary>
        /// Checked only after each one-second sleep, so a client that never becomes ready fails
        /// after about five to six seconds: elapsed time exceeds 5000 only once the sixth sleep has
        /// finished.
        /// </summary>
        public static readonly int ClientReadyTimeoutMs = 5000;

        protected static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.NetworkConfig.CmmQuery", SourceLevels.Information);

        /// <summary>
        /// Also becomes the debug name of the thread that runs the client.
        /// </summary>
        private readonly string debugName;

        private readonly ManagerClient managerClient;

        public ConMonManagerQuerier(SolteRen.Environment env, string debugName)
        {
            this.debugName = debugName;
            managerClient = new ManagerClient(env, traceSource, debugName);
        }

        protected ManagerClient Client
        {
            get { return managerClient; }
        }

        public PerNetworkResources<ManagerInterface> GetCurrentConMonConfiguredInterfaces()
        {
            if (!StartClient()) return null;

            // TakeWhile stops at the first entry whose name is null or empty, so later entries are
            // dropped even if they are named. For example, [eth0, "", eth1] yields only eth0.
            return
                PerNetworkResources <ManagerInterface>.BuildFrom(
                    managerClient.ConfiguredInterfaces.TakeWhile(i => !string.IsNullOrEmpty(i.Name)));
        }

        protected bool StartClient()
        {
            // ReSharper disable once UnusedVariable
            var framesFromSmeTask = Task.Run(() => RunManagerClient());

            return WaitForManagerClientReady();
        }

        private bool WaitForManagerClientReady()
        {
            // Int subtraction of TickCount values gives the right elapsed time even across
            // TickCount wrapping, because unchecked overflow is the C# default.
            var startTicks = System.Environment.TickCount;

            while (!managerClient.IsReady)
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "Waiting for ConMon Manager Client to be ready...");
                Thread.Sleep(1000);
                if (System.Environment.TickCount - startTicks > ClientReadyTimeoutMs)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to configure ConMon Manager Client in time.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// On the finaliser path (false) the client is left alone, and the finally block always
        /// runs the base disposal.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    managerClient.Dispose();
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        private void RunManagerClient()
        {
            ThreadManager.AddAndSetDebugName(debugName);
            try
            {
                managerClient.Run();
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "RunManagerClient: Exception: {0}", ex);
                // When the flag is off, the exception is only logged and the task ends quietly.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
            finally
            {
                // Clears the name so the pooled thread does not keep it after the client stops.
                ThreadManager.ClearDebugName();
            }
        }
    }

    internal sealed class ConfiguredInterfacesPerNetworkSetter : ConMonManagerQuerier
    {
        private const string debugName = "TempestDante NIC config";

        public ConfiguredInterfacesPerNetworkSetter(PRIRORA.DanteDotNet.Environment env)
            : base(env, debugName) {}


        public PerNetworkResources<ManagerInterface> SetConMonConfiguredInterfaces(
            NicsSpecification specification)
        {
            if (!StartClient())
            {
                return null;
            }

            try
            {
                // The order of this array is the order in which CMM is asked to activate
                // interfaces and the order of the returned result.
                var managerInterfaces = specification.InConMonManagerOrder.ToArray();
                if (!Client.SetActiveInterfaces(managerInterfaces))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed requesting that CMM Client configure NICs: {0}.", specification);
                    return null;
                }

                traceSource.TraceEvent(TraceEventType.Verbose, 0, "Successfully configured NICs for Dante via CMM client: {0}", specification);

                // The result holds each requested entry that matches an available interface by
                // name, in requested order, with unmatched names dropped. For example, requesting
                // [A, B] with only B available yields [B].
                var availableInterfaces = Client.AvailableInterfaces;
                return
                    PerNetworkResources <ManagerInterface>.BuildFrom(
                        managerInterfaces.Select(
                                name => availableInterfaces.FirstOrDefault(iface => iface.Name.Equals(name))).WhereNotNull().ToArray());
            }
            catch (ArgumentException ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed requesting that CMM Client configure NICs: {0}", ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Critical, 0, "Unexpected exception configuring NICs for Dante via CMM client: {0}",
                    ex.Message);
                throw;
            }
        }
    }
}
