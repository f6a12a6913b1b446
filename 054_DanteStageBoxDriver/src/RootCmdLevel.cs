using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.CmdInterp;
using IDeviceCommand = PRIRORA.TempestDante.IODevice.Diagnostics.IDeviceCommand;

namespace PRIRORA.DanteStageBox.Driver
{
  /// <summary>
  /// This is the root STAGEbox command level; every exported ICommand is added to it once imports
  /// are satisfied.
  /// </summary>
  [Export(typeof(IDeviceCommand))]
  internal sealed class RootCmdLevel
    : InitComponentImporter<ICommand>, IDeviceCommand
  {
    private readonly CmdLevel m_AutomatedGainCmdLevel = new CmdLevel("STAGEbox", "Contoso Network IO Stage Box commands.");

    // IDeviceCommand Members
    public CmdBase BuildCmd()
    {
      return m_AutomatedGainCmdLevel;
    }

    // InitComponentImporter overrides
    protected override void HandleImportsSatisfied()
    {
      // The base class fills Components, so it must run before the loop.
      base.HandleImportsSatisfied();

      // Iterate over all the plugin commands Components and add them to our command level
      foreach (var cmd in this.Components)
      {
        cmd.AddToLevel(m_AutomatedGainCmdLevel);
      }
    }
  }
}
