/*
 * Supplies a diagnostics command that prints each classification supported by the global driver
 * factory. Each line pairs the classification name in quotes with the namespace of the driver type
 * mapped to it. The command takes no arguments.
 */
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.Diagnostics
{
  [Export(typeof (IDeviceCommand))]
  internal sealed class SupportedClassificationsCommand : IDeviceCommand
  {
    public CmdBase BuildCmd()
    {
      return (CmdBase) new Cmd("SUPportedCLaSsifications", "Print information about supported dante device classifications.", new CmdArgsDelegate(this.PrintSupportedClassifications), new Argument[0]);
    }

    private void PrintSupportedClassifications(UserArgumentValues arguments)
    {
      // Only the namespace of the mapped type is printed, so two driver types in one namespace
      // print identical right-hand sides.
      foreach (System.Collections.Generic.KeyValuePair<Classification, Type> supportedClassification in GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications)
        Console.WriteLine("\"{0}\" = {1}", (object) supportedClassification.Key.Name, (object) supportedClassification.Value.Namespace);
    }
  }
}
