/*
 * Starts a ConMon manager client on a background task, waits for it to report ready, and then
 * reads or sets the network interfaces it manages. CmmQuery owns the client and the wait, and each
 * public query returns null if the client is not ready within the timeout. CmmNicConfigurer also
 * asks the client to activate the interfaces named by a NicsSpecification and returns the matching
 * available interfaces grouped per network. Disposing either type disposes the client.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.TempestDante.NetworkConfig;
using SolteRen.ConMon;


namespace PRIRORA.TempestDante
{
	class CmmQuery : EphemeralObject
	{
		protected static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.NetworkConfig.CmmQuery", SourceLevels.Information);
		protected ManagerClient Client => managerClient;

		public CmmQuery(SolteRen.Environment environment, string threadName)
		{
			this.threadName = threadName;
			managerClient = new ManagerClient(environment, trace, threadName);
		}

        /// <summary>
        /// Keeps only the leading configured interfaces up to the first one whose name is null or
        /// empty, so names A, B, "", C give a result built from A and B.
        /// </summary>
        public PerNetworkResources<ManagerInterface> GetConfiguredInterfaces()
        {
            if (!StartAndWaitUntilReady()) {
                return null;
            }

            return PerNetworkResources<ManagerInterface>.BuildFrom(managerClient.ConfiguredInterfaces.TakeWhile(managerInterface => !string.IsNullOrEmpty(managerInterface.Name)));
        }

		protected bool StartAndWaitUntilReady()
		{
			// Run is not awaited: it keeps going on a pool thread while the calling thread polls
			// for readiness.
			Task.Run(() => RunManagerClient());
			return WaitUntilReady();
		}

		/// <summary>
		/// Blocks the caller and polls IsReady once a second, checking the elapsed time after each
		/// sleep. With the 5000 ms limit it gives up on about the sixth failed poll.
		/// </summary>
		private bool WaitUntilReady()
		{
			var startTicks = System.Environment.TickCount;
			while (!managerClient.IsReady) {
				trace.TraceEvent(TraceEventType.Verbose, 0, "Waiting for ConMon Manager Client to be ready...");
				Thread.Sleep(1000);
				if (System.Environment.TickCount - startTicks <= ReadyTimeoutMilliseconds) continue;
				trace.TraceEvent(TraceEventType.Error, 0, "Failed to configure ConMon Manager Client in time.");
				return false;
			}

			return true;
		}

		protected override void Dispose(bool disposing)
		{
			try {
				if (disposing) {
					managerClient.Dispose();
				}
			} finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Names the pool thread for diagnostics while the client runs. An exception is logged, and
		/// it is rethrown only when ProcessUtil.UnhandledExceptionsTerminateProcess is set.
		/// </summary>
		void RunManagerClient()
		{
			ThreadManager.AddAndSetDebugName(threadName);
			try {
				managerClient.Run();
			} catch (Exception x) {
				trace.TraceEvent(TraceEventType.Error, 0, "RunManagerClient: Exception: {0}", x);
				if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
					throw;
				}
			} finally {
				ThreadManager.ClearDebugName();
			}
		}

		readonly string threadName;
		readonly ManagerClient managerClient;

        public static readonly int ReadyTimeoutMilliseconds = 5000;
	}

	sealed class CmmNicConfigurer : CmmQuery
	{
		const string ThreadName = "TempestDante NIC config";

		public CmmNicConfigurer(DanteDotNet.Environment environment)
			: base(environment, ThreadName)
		{

		}

	    /// <summary>
	    /// Returns null when the client is not ready, when SetActiveInterfaces reports failure, or
	    /// on an ArgumentException; any other exception is logged as critical and rethrown. The
	    /// result keeps the specification's order and drops names with no matching available
	    /// interface, so asking for eth1 then eth0 when only eth0 is available gives just eth0.
	    /// </summary>
	    public PerNetworkResources<ManagerInterface> ConfigureInterfaces(NicsSpecification specification)
		{
			if (!StartAndWaitUntilReady()) {
				return null;
			}

			try {
				var interfaceNames = specification.InConMonManagerOrder.ToArray();
				if (!Client.SetActiveInterfaces(interfaceNames)) {
					trace.TraceEvent(TraceEventType.Error, 0, "Failed requesting that CMM Client configure NICs: {0}.");
					return null;
				}

				trace.TraceEvent(TraceEventType.Verbose, 0, "Successfully configured NICs for Dante via CMM client: {0}", specification);
				var availableInterfaces = Client.AvailableInterfaces;
				return PerNetworkResources<ManagerInterface>.BuildFrom(interfaceNames.Select(name => availableInterfaces.FirstOrDefault(managerInterface => managerInterface.Name.Equals(name))).
					WhereNotNull().ToArray());
			} catch (ArgumentException x) {
				trace.TraceEvent(TraceEventType.Error, 0, "Failed requesting that CMM Client configure NICs: {0}", x.Message);
				return null;
			} catch (Exception x) {
				trace.TraceEvent(TraceEventType.Critical, 0, "Unexpected exception configuring NICs for Dante via CMM client: {0}", x.Message);
				throw;
			}
		}
	}
}
