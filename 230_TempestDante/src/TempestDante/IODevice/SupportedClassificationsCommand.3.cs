/*
 * A diagnostic command that prints every device classification supported by the global Dante
 * device driver factory.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(IDeviceCommand))]
    internal sealed class SupportedClassificationsCommand : IDeviceCommand
    {
        public SupportedClassificationsCommand()
        {
        }

        public CmdBase BuildCmd()
        {
            // The handler ignores the parsed user arguments and only prints.
            return new Cmd("SUPportedCLaSsifications", "Print information about supported dante device classifications.", PrintSupportedClassifications);
        }

        private void PrintSupportedClassifications(UserArgumentValues args)
        {
            foreach (var devType in GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications)
            {
                // Each line shows the key's name in quotes, then the value's namespace, in the
                // order the factory's collection enumerates.
                Console.WriteLine("\"{0}\" = {1}", devType.Key.Name, devType.Value.Namespace);
            }
        }
    }
}
