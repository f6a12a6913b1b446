/*
 * Gathers every imported ICommand component into one command level named LiveDanteExpansion and
 * hands that level out as this device's command.
 */
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveDanteExpansion.DualDomain {
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IDeviceCommand))]
  sealed class LdeDeviceCommands : InitComponentImporter<ICommand>, IDeviceCommand {
    public LdeDeviceCommands() {
    }

    /// <summary>
    /// Returns the same CmdLevel instance on every call; nothing is rebuilt here.
    /// </summary>
    public CmdBase BuildCmd() {
      return commandLevel;
    }

    /// <summary>
    /// The base handling runs first, then each component's Cmd is added to the level, so BuildCmd
    /// returns a level without these commands until this has run.
    /// </summary>
    protected override void HandleImportsSatisfied() {
      base.HandleImportsSatisfied();
      foreach (var component in Components) {
        commandLevel.AddCmd(component.Cmd);
      }
    }

    readonly CmdLevel commandLevel = 
        new CmdLevel("LiveDanteExpansion", "PRIRORA Live Dante Expansion commands.");
  }
}
