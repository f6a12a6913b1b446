/*
 * Provides the MANager diagnostic command, which attaches a temporary ManagerClient to the shared
 * environment and runs it on a thread-pool task. It then waits a few seconds for the client to
 * report ready, optionally applies a comma-separated list of active interfaces, and prints the
 * manager's state. The Verbose switch raises the shared trace level for one invocation only, and
 * the client is disposed when the command finishes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using static PRIRORA.UtilsLib.ThreadManager;
using static PRIRORA.UtilsLib.ProcessUtil;
using static PRIRORA.UtilsLib.EnumerableExtensions;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon {
  /// <summary>
  /// A command to interact with the ConMon Manager.
  /// </summary>
  [Export(typeof(Command))]
  class ManagerCommand : Command {
    /// <summary>
    /// String used when attaching to a ConMon Manager.
    /// </summary>
    private const string ManagerClientName =
      "ConMon Manager Client diagnostics";

    /// <summary>
    /// The command name.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    private const string cmdName = "MANager";

    /// <summary>
    /// Upper bound, in seconds, that TryWaitForReady polls IsReady before giving up; it is compared
    /// against elapsed milliseconds, so 5 becomes 5000.
    /// </summary>
    private const int ManagerCtorWaitTimeSec = 5;

    private readonly Environment environment;

    [ImportingConstructor]
    private ManagerCommand(
      [Import(RequiredCreationPolicy = CreationPolicy.Shared)]
      EnvironmentAccessor environmentAccessor) {
      environment = environmentAccessor.Environment;
    }

    private static readonly OptionalArgument activeInterfaceArg =
      new OptionalArgument(
        "SetActiveInterfaces",
        "Set the active network interface(s); comma-separate in " +
        "quotes, i.e. \"primary, secondary\".");

    private static readonly SwitchArgument verboseOutputArg =
      new SwitchArgument(
        'v',
        "Verbose",
        "Display verbose output.");

    /// <inheritdoc/>
    public override CmdBase Cmd =>
      new Cmd(
        ManagerCommand.cmdName,
        $"Interact with the {nameof(ConMon)} Manager; provide no " +
        "args for status.",
        RunManager,
        activeInterfaceArg,
        verboseOutputArg);

    /// <summary>
    /// Runs one manager session; the trace level captured on entry is restored in the outer finally
    /// whether the client never gets ready, something throws, or the session completes.
    /// </summary>
    private void RunManager(UserArgumentValues userArgs) {
      // copy the current tracing level
      SourceLevels prevTracingLevel = Trace.Switch.Level;

      if (userArgs.ArgumentIsPresent(verboseOutputArg.Name)) {
        Trace.Switch.Level = SourceLevels.Verbose;
      }

      try {
        using (
          var client =
            new ManagerClient(
              environment,
              Trace /* shared trace */,
              ManagerClientName)) {
          // client.Run is started on the thread pool so that this thread can go on to poll IsReady
          // and issue requests while the client runs.
          Task clientTask = Task.Run(() => {
            string name = $"{typeof(ManagerCommand).Namespace}.CmdCallback";

            try {
#pragma warning disable S112 // General exceptions should never be thrown
              AddAndSetDebugName(name);

              client.Run();
#pragma warning restore S112 // General exceptions should never be thrown
            }
            catch (Exception exc) {
              Console.WriteLine("CmdCallback: Exception {0}", exc);

              // Exceptions from Run are always printed; they are rethrown, faulting the task, only
              // when the process is set to terminate on unhandled exceptions, and otherwise the
              // task simply ends.
              if (UnhandledExceptionsTerminateProcess) {
                throw;
              }
            }
            finally {
              ClearDebugName();
            }
          });

          // If the client never becomes ready, nothing is set or printed, but the using and
          // finally blocks still dispose the client and restore tracing.
          if (!TryWaitForReady(client)) {
            return; // -------------> EARLY RETURN
          }

          // If the SetActiveInterfaces argument is present, parse the value
          // and attempt to activate the supplied interface(s).
          if (
           userArgs.GetValueForArgument(activeInterfaceArg.Name,
           out string interfaceList)) {
         
            // Pieces that are empty after trimming are dropped: "primary, ,secondary" gives
            // "primary", "secondary".
            string[] interfaces =
              (from str in interfaceList.Split(',')
               where str.Trim().Length > 0
               select str.Trim()).ToArray();

            // Example: "primary, secondary" trims to primary and secondary and is echoed as
            // "Setting interfaces to primary secondary...".
            Console.WriteLine(
              "Setting interfaces to {0}...",
              interfaces.AsString(
                useQuotes: false,
                delimiter: " "));

            // setting has no return code to check;
            // we'll dump the output below
            client.SetActiveInterfaces(interfaces);
          }

          ConMon.ManagerPrinter.PrintManager(client);
        }
      }
      finally {
        Trace.Switch.Level = prevTracingLevel;
      }
    }
    
    private static bool TryWaitForReady(
      ManagerClient client) {
      // Sleeps one second before each elapsed check, so a client that never becomes ready returns
      // false after about five or six seconds, at the first check past 5000 ms; a client already
      // ready returns true at once without sleeping.
      int startTick = System.Environment.TickCount;

      while (!client.IsReady) {
        Trace.TraceEvent(
          TraceEventType.Information,
          0,
          $"Waiting for {nameof(ConMon)} Manager Client " +
          "to be ready...");
        Thread.Sleep(1000); // <<--- INTENTIONALLY LOCAL SLEEP

        if (System.Environment.TickCount - startTick > ManagerCtorWaitTimeSec * 1000) {
          Trace.TraceEvent(
            TraceEventType.Error,
            0,
            "Failed to configure " + nameof(ConMon) + " Manager "
            + "Client in time.");

          return false;
        }
      }

      return true;
    }

  }
}
