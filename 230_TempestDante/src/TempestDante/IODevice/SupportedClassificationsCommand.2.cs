namespace PRIRORA.TempestDante.IODevice
{
  using System;
  using System.ComponentModel.Composition;
  using PRIRORA.CmdInterp;
  using PRIRORA.NetworkTypes.IODevice;
  using PRIRORA.TempestDante.IODevice.Construction;
  using PRIRORA.TempestDante.IODevice.Diagnostics;

  /// <summary>
  /// Console command to print the device classifications, and the types to which they are mapped, supported by the Dante device framework.
  /// </summary>
  [Export(typeof(IDeviceCommand))]
  internal sealed class SupportedClassificationsCommand : IDeviceCommand
  {
    public CmdBase BuildCmd()
    {
      // The mixed capitals in the command name appear to mark an abbreviated form. How the
      // interpreter matches names is defined outside these files.
      return new Cmd
                 (
                   @"SUPportedCLaSsifications",
                   @"Print information about supported dante device classifications.",
                   Run
                 );
    }

    private void Run(UserArgumentValues arguments)
    {
      foreach (var classification in GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications)
      {
        // Each line pairs the classification key's Name with the Namespace of the type it maps to.
        System.Console.WriteLine("\"{0}\" = {1}", classification.Key.Name, classification.Value.Namespace);
      }
    }
  }
}
