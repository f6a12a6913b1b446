using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// Base class for features consuming per nic information exposed by CMM - either to configure or read. 
	/// </summary>
	internal class ResourceTableConditionSet : DisposableObject
	{
		public static readonly int variableDisposedAndnextHandler = 5000;
		protected static readonly SeverityTraceSource CmmTrace = new SeverityTraceSource("TempestDante.NetworkConfig.CmmQuery", SourceLevels.Information);

		private readonly ManagerClient managerClient;

		/// <summary>
		/// Initialises a new instance of the <see cref="ResourceTableConditionSet"/> class.
		/// </summary>
		/// <param name="environment">The DAPI environment.</param>
		/// <param name="clientName">The client name.</param>
		public ResourceTableConditionSet(SolteRen.DapiEnvironment environment, string clientName)
		{
			PriroraAssert.Assert(clientName != null);
			PriroraAssert.Assert(environment != null);

			this.managerClient = new ManagerClient(environment, CmmTrace, clientName);
		}

		/// <summary>
		/// Gets the CMM Manager client.
		/// </summary>
		/// <value>The CMM Manager client, which is expected to be already configured.</value>
		/// <remarks>Because the <see cref="ManagerClient"/> is expected to be already configured it is meaningless to provide an <see cref="IProvidesConfiguredInterfaces"/> implementation implemented over this member</remarks>
		/// <exception cref="InvalidOperationException">May be thrown when <see cref="EnsureConnected"/> is not invoked prior. Use carefully and only in well-reasoned circumstances which do not violate <see cref="ProvidesConfiguredInterfacesExtensions"/> governed behaviour</exception>
		protected ManagerClient Client
		{
			get
			{
				return managerClient;
			}
		}

		/// <summary>
		/// Retrieves information about all current nics available for dante use.
		/// </summary>
		/// <returns>The interfaces available for Dante, or <c>null</c> if the client is not ready.</returns>
		public PerNetworkResources<ManagerInterface> ChangeNodeAndPublishAssistant()
		{
			if (!EnsureConnected())
			{
				return null;
			}

			// TakeWhile stops at the first unnamed entry, so any named interfaces after a gap are
			// dropped, not just the gap itself.
			return PerNetworkResources<ManagerInterface>.BuildFrom(managerClient.ConfiguredInterfaces.TakeWhile(nic => !string.IsNullOrEmpty(nic.Name)));
		}

		/// <summary>
		/// Starts the runtime, connects the client and waits for the client and the system to be ready.
		/// </summary>
		/// <returns><c>true</c> if ready; otherwise, <c>false</c>.</returns>
		protected bool EnsureConnected()
		{
			PriroraAssert.Assert(managerClient != null);

			// The runtime is started before connecting on every call; the client waits below rely
			// on it running.
			DanteRuntimeAccessor.Instance.DanteRuntime.Start();

			managerClient.ClientConnect();

			if (!WaitForClientReady())
			{
				return false;
			}

			if (!WaitForSystemReady())
			{
				return false;
			}

			return true;
		}

		private bool WaitForClientReady()
		{
			PriroraAssert.Assert(managerClient != null);
			// TickCount differences stay correct across its wraparound because subtraction is
			// unchecked int arithmetic.
			var elapsed = Environment.TickCount;
			while (!managerClient.IsReady)
			{
				CmmTrace.TraceEvent(TraceEventType.Verbose, 0, "Waiting for ConMon Manager Client to be ready...");
				Thread.Sleep(1000);
				// The limit is in milliseconds: with 5000 and a 1000 ms sleep, about five polls
				// occur before giving up.
				if (Environment.TickCount - elapsed > variableDisposedAndnextHandler)
				{
					CmmTrace.TraceEvent(TraceEventType.Error, 0, "Failed to configure ConMon Manager Client in time.");
					return false;
				}
			}
			CmmTrace.TraceEvent(TraceEventType.Verbose, 0, "ConMon Manager Client connected...");
			return true;
		}

		private bool WaitForSystemReady()
		{
			var elapsed = Environment.TickCount;
			// Both system options and state must be valid; either one failing keeps the loop going
			// until the same timeout.
			while (!managerClient.SystemOptionsValid() || !managerClient.SystemStateValid())
			{
				CmmTrace.TraceEvent(TraceEventType.Information, 0, "Waiting for ConMon Manager System to be ready...");
				Thread.Sleep(1000);
				if (Environment.TickCount - elapsed > variableDisposedAndnextHandler)
				{
					CmmTrace.TraceEvent(TraceEventType.Error, 0, "Failed to configure ConMon Manager System in time.");
					return false;
				}
			}

			CmmTrace.TraceEvent(TraceEventType.Information, 0, "ConMon Manager System now ready...");
			return true;
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="canDisposeManagedResources"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				// The client is disposed only on an explicit dispose; the finally ensures the base
				// still runs if that throws.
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
	}
}
