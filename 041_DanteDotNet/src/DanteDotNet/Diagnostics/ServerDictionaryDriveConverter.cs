/*
 * Builds a Browsing command level holding six subcommands and exposes it through MEF as an
 * ICommand, so the host can attach it to its own level through AddToLevel. The level is assembled
 * once, in the constructor. Reconfirm, Rediscover and Restart each fetch the browser from
 * DanteAPI, create a request, attach a static completion callback and submit it. That callback
 * later reports success or failure on the console, based on WasSuccessful.
 */
using System;
using System.ComponentModel.Composition;
using SolteRen.Browsing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  /// <summary>
  /// MEF discovers this class through the ICommand export and creates it with the public
  /// parameterless constructor below.
  /// </summary>
  [Export(typeof(ICommand))]
  internal sealed class BrowsingCommands : ICommand
  {
    private readonly CmdLevel commandLevel;

    /// <summary>
    /// Each subcommand's Cmd property builds a new Cmd, so the level keeps the one taken here at
    /// construction.
    /// </summary>
    public BrowsingCommands()
    {
      commandLevel = new CmdLevel("Browsing", "Browsing commands");

      commandLevel.AddCmd(
        new ConditionTokenDriveConverter().Cmd);

      commandLevel.AddCmd(
        new ReconfirmCommand().Cmd);

      commandLevel.AddCmd(
        new RediscoverCommand().Cmd);

      commandLevel.AddCmd(
        new RestartCommand().Cmd);

      commandLevel.AddCmd(
        new SdpsCommand().Cmd);

      commandLevel.AddCmd(
        new SummaryCommand().Cmd);
    }

    /// <summary>
    /// Adds the whole Browsing level as a single nested entry under the caller's level, not the
    /// individual commands.
    /// </summary>
    public void AddToLevel(CmdLevel level)
    {
      level.AddCmd(commandLevel);
    }
  }

  internal sealed class ReconfirmCommand : Command
  {
    private const string deviceArgument = "device";

    public ReconfirmCommand() { }
    public override Cmd Cmd
    {
      get
      {
        var cmd = new Cmd("RECONfirm",
                          "Prompts reconfirmation of a device that may have been removed.",
                          Execute,
                          new MandatoryArgument(deviceArgument,
                                                "The name of the device to reconfirm"));
        return cmd;
      }
    }

    /// <summary>
    /// If no device value comes back, nothing is submitted and no output appears.
    /// </summary>
    private void Execute(UserArgumentValues args)
    {
      string deviceName;
      if (args.GetValueForArgument(deviceArgument, out deviceName))
      {
        PRIRORA.DanteDotNet.Browsing.Browser browser = DanteAPI.Browser;
        var request = new ReconfirmRequest(deviceName);
        // The callback is assigned before submission, so it is already in place whenever the
        // browser completes the request.
        request.Callback = OnReconfirmCompleted;
        browser.RequestReconfirm(request);
      }
    }

    /// <summary>
    /// Runs when the browser completes the request and reports the outcome only as console text.
    /// </summary>
    private static void OnReconfirmCompleted(ReconfirmRequest request)
    {
      if (request.WasSuccessful)
      {
        Console.WriteLine("Reconfirm succeeded.");
        return;
      }

      Console.WriteLine("Reconfirm failed.");
    }
  }

  internal sealed class RediscoverCommand : Command
  {
    public RediscoverCommand() { }
    public override Cmd Cmd
    {
      get
      {
        return new Cmd("REDISCover",
                       "Prompts discovery of devices that may have been missed.",
                       Execute);
      }
    }

    /// <summary>
    /// Follows the same submit-and-callback pattern as reconfirm, but takes no arguments.
    /// </summary>
    private void Execute()
    {
      PRIRORA.DanteDotNet.Browsing.Browser browser = DanteAPI.Browser;
      var request = new RediscoverRequest();
      request.Callback = OnRediscoverCompleted;
      browser.RequestRediscover(request);
    }

    private static void OnRediscoverCompleted(RediscoverRequest request)
    {
      if (request.WasSuccessful)
      {
        Console.WriteLine("Rediscovery succeeded.");
        return;
      }

      Console.WriteLine("Rediscovery failed.");
    }
  }

  internal sealed class RestartCommand : Command
  {
    public RestartCommand() { }
    public override Cmd Cmd
    {
      get
      {
        return new Cmd("RESTart", "Restart browsing using last used settings.",
                       Execute);
      }
    }

    private void Execute()
    {
      PRIRORA.DanteDotNet.Browsing.Browser browser = DanteAPI.Browser;
      var request = new RestartRequest();
      request.Callback = OnRestartCompleted;
      browser.RequestRestart(request);
    }

    private static void OnRestartCompleted(RestartRequest request)
    {
      if (request.WasSuccessful)
      {
        Console.WriteLine("Restart succeeded.");
        return;
      }

      Console.WriteLine("Restart failed.");
    }
  }
}
