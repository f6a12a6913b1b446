/*
 * Builds the LiveDanteExpansion command level. After imports are satisfied, the Cmd of each
 * imported ICommand is added to this single level, which BuildCmd returns.
 */
namespace LiveDanteExpansion.DualDomain
{
  using System.ComponentModel.Composition;
  using PRIRORA.CmdInterp;
  using PRIRORA.Diagnostics;
  using TempestDante.IODevice.Diagnostics;
  using UtilsLib.Composition;

  [Export(typeof (IDeviceCommand)), PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class LiveDanteExpansionDeviceCommand : InitComponentImporter<ICommand>, IDeviceCommand
  {
    private readonly CmdLevel cmdLevel = new CmdLevel(@"LiveDanteExpansion", @"Northbridge Live Dante Expansion commands.");

    public CmdBase BuildCmd()
    {
      return cmdLevel;
    }

    protected override void HandleImportsSatisfied()
    {
      base.HandleImportsSatisfied();

      // Commands are added only here, after the base handler, so BuildCmd called before this point
      // returns the level without them.
      foreach (ICommand iCommand in Components) cmdLevel.AddCmd(iCommand.Cmd);
    }
  }
}
