/*
 * Exported as a device command that builds a SUPportedCLaSsifications command. When run, it prints
 * one line per classification that the global driver factory supports, pairing the
 * classification's name with the Namespace of its mapped value.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
  [Export(typeof(IDeviceCommand))]
  internal sealed class NetworkConverterDirectoryManager: IDeviceCommand
  {
    public NetworkConverterDirectoryManager()
    {
    }

    public PRIRORA.CmdInterp.CmdBase BuildCmd()
    {
      return new Cmd("SUPportedCLaSsifications", "Print information about supported dante device classifications.", this.PrintSupportedClassifications);
    }

    private void PrintSupportedClassifications(UserArgumentValues a)
    {
      foreach (var pair in GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications)
      {
        Console.WriteLine("\"{0}\" = {1}", pair.Key.Name, pair.Value.Namespace);
      }
    }
  }
}
