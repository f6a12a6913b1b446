using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using SolteRen.ConMon;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Owns a ConMon manager client and blocks the caller, for up to about five seconds per stage,
    /// until it and the system state are ready.
    /// </summary>
    internal class ClientDictionary : DisposableObject
    {
        /// <summary>
        /// Applied separately to readiness and to system state, so detection can block for about 5
        /// s + 5 s plus up to one 1 s sleep per stage.
        /// </summary>
        public static readonly int ConfigureTimeoutInMilliseconds = 5000;
        protected static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.NetworkConfig.CmmQuery", SourceLevels.Information);

        /// <summary>
        /// access to the client
        /// </summary>
        protected ManagerClient ConmonManagerClient
        {
            get { return disposing_conMonClient; }
        }

        readonly ManagerClient disposing_conMonClient;

        /// <summary>
        /// query the configured network interfaces from the CMM
        /// </summary>
        public PerNetworkResources<ManagerInterface> QueryNetworkInterfacesWithPrimaryFirst()
        {
            if (!DetectCmmClient())
            {
                return null;
            }
            // TakeWhile stops at the first interface with no name, so slots after an empty one are
            // dropped even if they are named.
            return PerNetworkResources<ManagerInterface>.BuildFrom(disposing_conMonClient.ConfiguredInterfaces.TakeWhile(i => string.IsNullOrEmpty(i.Name) == false));
        }//QueryNetworkInterfacesWithPrimaryFirst

        /// <summary>
        /// Create a CMM client.
        /// </summary>
        /// <param name="environment">The Dante Environment instance.</param>
        /// <param name="userAgent">The application name that the CMM communicates as.</param>
        public ClientDictionary(SolteRen.DapiEnvironment environment, string userAgent)
        {
            PriroraAssert.Assert(userAgent != null);
            PriroraAssert.Assert(environment != null);
            // attach to the Cmm service on the LocalHost
            disposing_conMonClient = new ManagerClient(environment, trace, userAgent);
        }//ClientDictionary

        /// <summary>
        /// initialise the CMM client and start communications,
        /// then wait until the client and the system state are ready
        /// </summary>
        protected bool DetectCmmClient()
        {
            PriroraAssert.Assert(disposing_conMonClient != null);

            // ensure this is running
            PRIRORA.DanteDotNet.DanteRuntimeAccessor.Instance.DanteRuntime.Start();

            // connect the CMM Client *async*
            disposing_conMonClient.ClientConnect();

            // Order matters: system options and state are only checked once the client reports
            // ready.
            if (!GetConfigured())
                return false;

            if (!GetSystemState())
                return false;

            return true;
        }//DetectCmmClient

        /// <summary>
        /// wait for the client to be ready
        /// </summary>
        private bool GetConfigured()
        {
            PriroraAssert.Assert(disposing_conMonClient != null);
            // wait for it to be ready
            int timeStart = Environment.TickCount;
            // The timeout is checked only after each 1 s sleep, so failure is reported after about
            // 6 s, not exactly 5 s.
            while (!disposing_conMonClient.IsReady)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Waiting for ConMon Manager Client to be ready...");
                Thread.Sleep(1000);

                // allow time for a response to arrive, then timeout
                if (Environment.TickCount - timeStart > ConfigureTimeoutInMilliseconds)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to configure ConMon Manager Client in time.");
                    return false;
                }
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "ConMon Manager Client connected...");
            return true;
        }//GetConfigured


        /// <summary>
        /// get the  system state
        /// </summary>
        private bool GetSystemState()
        {
            // wait for system state
            int timeStart = Environment.TickCount;
            while (disposing_conMonClient.SystemOptionsValid() == false || disposing_conMonClient.SystemStateValid() == false)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Waiting for ConMon Manager System to be ready...");
                Thread.Sleep(1000);

                // allow time for a response to arrive, then timeout
                if (Environment.TickCount - timeStart > ConfigureTimeoutInMilliseconds)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to configure ConMon Manager System in time.");
                    return false;
                }
            }

            trace.TraceEvent(TraceEventType.Information, 0, "ConMon Manager System now ready...");
            return true;
        }//GetSystemState

        /// <summary>
        /// The client is only disposed on the managed path; base disposal runs even if that throws.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    disposing_conMonClient.Dispose();
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }//Dispose
    }//ClientDictionary
}//TempestDante
