/*
 * Builds the RXMONitoring command level and adds two child commands to it: the Cmd of
 * CommandTokenOutlineAttribute and the Cmd of ResourceHelperOutlineAttribute. Cmd returns that
 * level.
 */
using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  /// <summary>
  /// <para>A command level for configuring the reception of ConMon monitoring messages.</para>
  /// </summary>
  internal class RxMonitoringCmds : Command
  {
    private readonly CmdLevel cmdLevel;

    internal RxMonitoringCmds()
    {
      cmdLevel = new CmdLevel("RXMONitoring", "Commands that configure the reception of monitoring messages.");
      cmdLevel.AddCmd(new CommandTokenOutlineAttribute().Cmd);
      cmdLevel.AddCmd(new ResourceHelperOutlineAttribute().Cmd);
    }

    #region Overrides of Command

    /// <inheritdoc />
    public override CmdBase Cmd
    {
      // Returns the level built once in the constructor, so every read gets the same instance.
      get { return cmdLevel; }
    }

    #endregion
  }
}
