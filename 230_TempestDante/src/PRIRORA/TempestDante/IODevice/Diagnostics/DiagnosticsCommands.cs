/*
 * Owns the shared "IODevice" diagnostics level. Once the imports are satisfied, it fills the level
 * with the command built by each imported device command. AddToLevel attaches this level under a
 * parent, and DeviceDiagnosticsLevels adds its per-device levels to the same level.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.UtilsLib.Composition;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.Diagnostics
{
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof (ICommand))]
  internal sealed class DiagnosticsCommands : InitComponentImporter<IDeviceCommand>, ICommand
  {
    private readonly CmdLevel level = new CmdLevel("IODevice", "Dante I/O Device diagnostics.");

    public CmdLevel Level => this.level;

    protected override void HandleImportsSatisfied()
    {
      base.HandleImportsSatisfied();
      foreach (IDeviceCommand component in (IEnumerable<IDeviceCommand>) this.Components)
        this.level.AddCmd(component.BuildCmd());
    }

    void ICommand.AddToLevel(CmdLevel parentLevel)
    {
      parentLevel.AddCmd((CmdBase) this.level);
    }
  }
}
