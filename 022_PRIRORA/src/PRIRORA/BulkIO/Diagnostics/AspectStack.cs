/*
 * Implements the CLEAR console command, which clears devices from MADI ports at three scopes:
 * every primary port of every range, every primary port of one range, or a single port. The
 * handler checks the "all" switch first, then the host number, then the optional port number. It
 * then dispatches to one of three helpers, each of which calls the device manager's clear
 * operation once per port. Any exception raised in the handler is caught and printed rather than
 * propagated.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.BulkIO.Diagnostics
{
  [Export(typeof(CommandBase))]
  sealed class AspectStack : CommandBase
  {
    readonly Cmd cmd;

    [ImportingConstructor]
    AspectStack()
    {
      cmd = new Cmd(
        "CLEAR",
        "Clears device(s) from I/O ports.",
        DeleteStore,
        OptionalHostArgument,
        OptionalPortArgument,
        SwitchAllArgument);
    }

    public override Cmd Cmd
    {
      get { return cmd; }
    }

    void DeleteStore(UserArgumentValues argumentValues)
    {
      try
      {
        // The "all" switch takes precedence over any host and port values that were also given.
        if (argumentValues.ArgumentIsPresent("all"))
        {
          OpenIcon();
          return;
        }

        int i;
        var firstValuePresent = argumentValues.GetInt32ValueForArgument(OptionalHostArgument.Name, out i);
        if (!firstValuePresent)
        {
          Console.WriteLine("You must specify a host number or use the \"all\" argument.");
          return;
        }

        int j;
        var secondValuePresent = argumentValues.GetInt32ValueForArgument(OptionalPortArgument.Name, out j);
        if (secondValuePresent)
        {
          DeployCommand(i, j);
        }
        else
        {
          AttachDialog(i);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("Encountered an error clearing devices: {0}", ex.Message);
      }
    }

    void AttachDialog(int host)
    {
      var madiPortRange = GetMadiPortRange(host);
      if (madiPortRange == null)
      {
        return;
      }
      // GenerateToolbar performs the clear and returns true on failure. The filter therefore
      // clears each port lazily as the loop runs and yields only the ports whose clear failed,
      // which are the ones reported.
      foreach (var port in madiPortRange.PrimaryMadiPortDrivers.Where(GenerateToolbar))
      {
        Console.WriteLine("Failed to clear port {0} of range", port.IndexOnHost);
      }
    }

    void DeployCommand(int host, int portIndex)
    {
      var madiPort = GetMadiPort(host, portIndex);
      if (madiPort == null)
      {
        return;
      }
      var portNumber = String.Format("{0}.{1}", host, portIndex);
      Console.WriteLine(
        DeviceManager.ClearDevice(madiPort.GlobalIndex, 0) ?
          "Cleared device on {0}." :
          "Failed to device on {0}.",
        portNumber);
    }

    void OpenIcon()
    {
      foreach (var port in DeviceManager.MadiPortRangeDrivers.SelectMany(_ => _.PrimaryMadiPortDrivers))
      {
        DeviceManager.ClearDevice(port.GlobalIndex, 0);
      }
    }

    bool GenerateToolbar(PrimaryMadiPortDriver port)
    {
      return !DeviceManager.ClearDevice(port.GlobalIndex, 0);
    }
  }
}
