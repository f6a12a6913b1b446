/*
 * Connects to the ConMon manager and blocks until it can be used. ConnectManager starts the Dante
 * runtime and asks the manager client to connect. It then polls, first, for client readiness and,
 * second, for valid system options and state, and each wait has its own timeout.
 * GetConfiguredInterfaces and subclasses call ConnectManager before they use Manager, and they
 * treat false as failure. The manager client is created in the constructor, owned by this object
 * and released in Dispose.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
    class ConMonClient : DisposableObject
    {
        private readonly ManagerClient _managerClient;

        public ConMonClient(SolteRen.DapiEnvironment dapiEnvironment, string clientName)
        {
            PriroraAssert.Assert(clientName != null);
            PriroraAssert.Assert(dapiEnvironment != null);
            _managerClient = new ManagerClient(dapiEnvironment, _trace, clientName);
        }

        /// <summary>
        /// The timeout in milliseconds applies to each wait on its own. Both waits together can
        /// block ConnectManager for about ten seconds or more.
        /// </summary>
        public static readonly int MillisecondTimeout = 5000;

        /// <summary>
        /// This trace source is static, so every instance and subclass shares it, and it is also
        /// passed to each ManagerClient.
        /// </summary>
        protected static readonly SeverityTraceSource _trace =
            new SeverityTraceSource("TempestDante.NetworkConfig.CmmQuery", SourceLevels.Information);

        protected ManagerClient Manager
        {
            get { return _managerClient; }
        }

        public PerNetworkResources<ManagerInterface> GetConfiguredInterfaces()
        {
            if (!ConnectManager())
                return null;

            // TakeWhile stops at the first interface whose name is null or empty, so later entries
            // are left out even when they have names. For example, the names "A", "", "B" give a
            // result built from "A" only.
            return PerNetworkResources<ManagerInterface>.BuildFrom(
                _managerClient.ConfiguredInterfaces
                .TakeWhile(managerInterface => !string.IsNullOrEmpty(managerInterface.Name)));
        }

        protected bool ConnectManager()
        {
            PriroraAssert.Assert(_managerClient != null);

            // The runtime is started on every connect attempt, before ClientConnect, so the
            // manager client is never asked to connect without it.
            DanteRuntimeAccessor.Instance.DanteRuntime.Start();

            _managerClient.ClientConnect();

            if (!WaitUntilClientReady())
                return false;

            // The system state is only polled once the client reports ready; if either wait times
            // out, ConnectManager returns false.
            if (!WaitUntilSystemReady())
                return false;

            return true;
        }

        private bool WaitUntilClientReady()
        {
            PriroraAssert.Assert(_managerClient != null);

            int startTimeMsec = System.Environment.TickCount;
            // Readiness is checked before sleeping, so a client that is already ready returns at
            // once. The timeout is checked only after each one-second sleep, so a timeout is
            // reported after about five or six seconds.
            while (!_managerClient.IsReady)
            {
                _trace.TraceEvent(TraceEventType.Verbose, 0, "Waiting for ConMon Manager Client to be ready...");
                Thread.Sleep(1000);

                if (System.Environment.TickCount-startTimeMsec > MillisecondTimeout)
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "Failed to configure ConMon Manager Client in time.");
                    return false;
                }
            }

            _trace.TraceEvent(TraceEventType.Verbose, 0, "ConMon Manager Client connected...");
            return true;
        }

        private bool WaitUntilSystemReady()
        {
            int startTimeMsec = System.Environment.TickCount;
            // The loop keeps going while either the options or the state is invalid, so both must
            // be valid together before it ends.
            while (!_managerClient.SystemOptionsValid() ||
                   !_managerClient.SystemStateValid())
            {
                _trace.TraceEvent(TraceEventType.Information, 0, "Waiting for ConMon Manager System to be ready...");
                Thread.Sleep(1000);

                if (System.Environment.TickCount-startTimeMsec > MillisecondTimeout)
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "Failed to configure ConMon Manager System in time.");
                    return false;
                }
            }

            _trace.TraceEvent(TraceEventType.Information, 0, "ConMon Manager System now ready...");
            return true;
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // The manager client is disposed only on the managed-dispose path, and the finally
                // block makes base disposal run even if that call throws.
                if (canDisposeManagedResources)
                    _managerClient.Dispose();
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
