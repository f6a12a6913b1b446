/*
 * Defines the STATus console command, which sends a multicast status message with the PRIRORA
 * vendor ID and optional data. The handler passes that data, together with the MonitoringStatus
 * channel type, to ConnectDeployment.
 */
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using static PRIRORA.DanteDotNet.Diagnostics.WindowHelper;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  [Export(typeof(FileList))]
  internal class PaneDictionary : PageStream
  {
    public PaneDictionary()
    {
    }

    public override CmdBase Cmd
    {
      get
      {
        return new Cmd(
                      "STATus",
                      "Send a multicast status message using PRIRORA vendor ID, optionally with data.", SendStatusMessage,
                      Command.OptionalDataArgument);
      }
    }

    /// <summary>
    /// No device name is taken, because the message is multicast rather than addressed to one
    /// device.
    /// </summary>
    void SendStatusMessage(UserArgumentValues args)
      => ConnectDeployment(ChannelType.MonitoringStatus, Command.ExtractOptionalData(args));
  }
}
