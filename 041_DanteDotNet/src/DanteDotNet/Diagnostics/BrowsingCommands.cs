/*
 * Groups the six browsing diagnostics commands under a single "Browsing" command level, and is
 * exported through MEF as an ICommand so that a host importing ICommand parts can attach the whole
 * group at once.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics {
  [Export(typeof(ICommand))]
  internal sealed class BrowsingCommands : ICommand {
    public BrowsingCommands() {
      _browsingCommands = new CmdLevel("Browsing", "Browsing commands");
      _browsingCommands.AddCmd(new DevicesCommand().Cmd);
      _browsingCommands.AddCmd(new ReconfirmDeviceCommand().Cmd);
      _browsingCommands.AddCmd(new RediscoverCommand().Cmd);
      _browsingCommands.AddCmd(new RestartBrowsingCommand().Cmd);
      _browsingCommands.AddCmd(new SdpsCommand().Cmd);
      _browsingCommands.AddCmd(new SummaryCommand().Cmd);
    }

    /// <summary>
    /// Adds the prebuilt level as one nested entry, so all six commands sit beneath it.
    /// </summary>
    public void AddToLevel(CmdLevel level) => level.AddCmd(_browsingCommands);
    private readonly CmdLevel _browsingCommands;
  }
}
