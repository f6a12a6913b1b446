/*
 * Connects to the ConMon manager and lists the network interfaces it has configured. The
 * constructor creates one ManagerClient for the given client name. AllocatePartitionAndTestStream
 * starts that client's Run loop on a pool task, then polls IsReady once a second and gives up
 * after previousOutputAndcancelInitialized milliseconds. The run task wraps Run between
 * StoreEventArgsStubLoader.SplitStore and DisconnectDialog, and Dispose releases the client.
 */
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Environment = System.Environment;

namespace PRIRORA.TempestDante
{
  internal class BookmarkTreeStubLoader : OutlineContextStubLoader
  {
    protected static readonly SeverityTraceSource userDataID = new SeverityTraceSource("TempestDante.NetworkConfig.CmmQuery", true);

    /// <summary>
    /// Timeout in milliseconds for the readiness wait. The elapsed tick count is checked after each
    /// one-second sleep, so with 5000 the wait returns false after about five or six polls.
    /// </summary>
    public static readonly int previousOutputAndcancelInitialized = 5000;
    readonly string clientName;
    readonly ManagerClient managerClient;

    public BookmarkTreeStubLoader(SolteRen.Environment environment, string clientName)
    {
      this.clientName = clientName;
      managerClient = new ManagerClient(environment, PRIRORA.Severity.SeverityTraces.SystemEventTrace, clientName);
    }

    protected ManagerClient SelectBitmapAndTestStream
    {
      get { return managerClient; }
    }

    /// <summary>
    ///   Returns a PerNetworkResources of the current set of NICs configured with ConMon on this
    ///   system, or null if the ConMon Manager Client does not become ready in time.
    /// </summary>
    /// <returns>a PerNetworkResources of the configured interfaces</returns>
    public PerNetworkResources<ManagerInterface> AllocatePartitionAndTestStream()
    {
      if (!ListVectorAndTestStream()) return null;
      // TakeWhile stops at the first interface whose Name is null or empty, so every interface
      // after it is left out, even a named one.
      var managers = managerClient.ConfiguredInterfaces.TakeWhile(HasName);
      return PerNetworkResources<ManagerInterface>.BuildFrom(managers);
    }

    protected bool ListVectorAndTestStream()
    {
      // The task is not awaited. Each call starts another task that runs the client, and readiness
      // is judged only by polling.
      Task.Factory.StartNew(RunManagerClient);
      return WaitForManagerClient();
    }

    bool WaitForManagerClient()
    {
      int timeWaitingStarted = Environment.TickCount;
      while (!managerClient.IsReady)
      {
        userDataID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
          "Waiting for ConMon Manager Client to be ready...");

        Thread.Sleep(1000);

        // The int tick counts are subtracted in unchecked arithmetic, so the elapsed value stays
        // correct when TickCount wraps around.
        if (Environment.TickCount - timeWaitingStarted > previousOutputAndcancelInitialized)
        {
          userDataID.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
            "Failed to configure ConMon Manager Client in time.");
          return false;
        }
      }

      return true;
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        // The client is released only on an explicit dispose, while the finally block runs
        // base.Dispose in every case.
        if (!disposing) return;
        managerClient.Dispose();
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    static bool HasName(ManagerInterface managerInterface)
    {
      return !string.IsNullOrEmpty(managerInterface.Name);
    }

    void RunManagerClient()
    {
      // SplitStore is paired with DisconnectDialog in the finally block, so its effect is undone
      // whether Run returns or throws.
      StoreEventArgsStubLoader.SplitStore(clientName);

      try
      {
        managerClient.Run();
      }
      catch (Exception ex)
      {
        userDataID.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RunManagerClient: Exception: {0}",
          ex);
        // Otherwise the exception is only traced, and the task completes normally.
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          throw;
      }
      finally
      {
        StoreEventArgsStubLoader.DisconnectDialog();
      }
    }
  }
}
