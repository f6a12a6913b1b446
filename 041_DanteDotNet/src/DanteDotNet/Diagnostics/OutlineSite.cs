/*
 * Implements a console command that connects a short-lived ConMon manager client and waits for it
 * to become ready. It can then set the client's active network interfaces from a comma-separated
 * argument, and it prints the manager's status. The verbose switch raises the shared trace level
 * for this run only, and the finally block restores the previous level even if connecting or
 * printing throws. The using block disposes the manager client on every path, including the early
 * return after a readiness timeout.
 */
using System;
using System.Linq;
using System.Threading;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  internal class OutlineSite: Command
  {
    const string clientName = "ConMon Manager Client diagnostics";
    const string commandName = "MANager";
    const int readyTimeoutSeconds = 5;

    public OutlineSite()
    {
    }

    static readonly OptionalArgument setActiveInterfacesArgument = new OptionalArgument("SetActiveInterfaces",
      "Set the active network interface(s); comma-separate in quotes, i.e. \"primary, secondary\".");

    static readonly SwitchArgument verboseArgument = new SwitchArgument('v', "Verbose", "Display verbose output.");

    public override CmdBase Cmd
    {
      get
      {
        return new Cmd(commandName,
          "Interact with the ConMon Manager; provide no args for status.",
          RunManager, setActiveInterfacesArgument, verboseArgument);
      }
    }

    void RunManager(UserArgumentValues args)
    {
      var previousLevel = Trace.Switch.Level;
      if (args.ArgumentIsPresent(verboseArgument.Name))
        Trace.Switch.Level = System.Diagnostics.SourceLevels.Verbose;
      try
      {
        using (var managerClient = new ManagerClient(DapiEnvironmentAccessor.Instance.DapiEnvironment, Trace, clientName))
        {
          managerClient.ClientConnect();
          // On a timeout nothing is printed to the console; the failure appears only in the trace.
          if(!WaitUntilReady(managerClient))
            return;

          string interfacesValue;
          if (args.GetValueForArgument(setActiveInterfacesArgument.Name, out interfacesValue))
          {
            // Parts are trimmed before empty ones are dropped, so a part made only of spaces
            // leaves no empty name.
            var interfaces = interfacesValue.Split(',')
              .Select(part => part.Trim())
              .Where(part => part.Length > 0)
              .ToArray();

            Console.WriteLine("Setting interfaces to {0}...", interfaces.AsString(false, true, " "));
            managerClient.SetActiveInterfaces(interfaces);
          }

          ManagerPrinter.PrintManager(managerClient);
        }
      }
      finally
      {
        Trace.Switch.Level = previousLevel;
      }
    }

    private static bool WaitUntilReady(ManagerClient managerClient)
    {
      // The elapsed time is found by int subtraction of TickCount values, which still gives the
      // right difference when TickCount wraps past int.MaxValue.
      var startTicks = Environment.TickCount;
      // A client that is already ready returns true at once, without sleeping.
      while (!managerClient.IsReady)
      {
        Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
          "Waiting for ConMon Manager Client to be ready...");
        Thread.Sleep(1000);
        // The check runs only after each one-second sleep, so a client that never becomes ready
        // returns false after at least five sleeps, once more than 5000 ms have passed.
        if (Environment.TickCount - startTicks > 5000)
        {
          Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
            "Failed to configure ConMon Manager Client in time.");
          return false;
        }
      }
      return true;
    }
  }
}
