/*
 * Owns the IODevice command level and, once imports are satisfied, fills it with the command each
 * imported IDeviceCommand builds. AddToLevel nests the whole level under the level passed in.
 * Because it is shared and also exported as its own type, components that import it get this same
 * instance and extend this same level.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante.IODevice
{
  [Export(typeof(ICommand))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  internal sealed class ResourceFactoryDirectoryManager:
  InitComponentImporter<IDeviceCommand>,
  ICommand
  {
    private readonly CmdLevel _cmdLevel = new CmdLevel("IODevice", "Dante I/O Device diagnostics.");

    public ResourceFactoryDirectoryManager()
    {
    }

    public CmdLevel DevicesCmdLevel { get { return this._cmdLevel; } }

    protected override void HandleImportsSatisfied()
    {
      base.HandleImportsSatisfied();
      foreach (IDeviceCommand component in this.Components)
      {
        this._cmdLevel.AddCmd(component.BuildCmd());
      }
    }

    void ICommand.AddToLevel(CmdLevel level)
    {
      level.AddCmd(this._cmdLevel);
    }
  }
}
