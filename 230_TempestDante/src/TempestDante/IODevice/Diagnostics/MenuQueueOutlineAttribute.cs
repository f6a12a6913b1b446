/*
 * Provides the SUPportedCLaSsifications diagnostic command, which prints one console line for each
 * classification known to the global driver factory.
 */
namespace PRIRORA.TempestDante.IODevice.Diagnostics
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using Construction;

    [Export(typeof(IDeviceCommand))]
    internal sealed class MenuQueueOutlineAttribute : IDeviceCommand
    {
        public CmdBase BuildCmd()
        {
            return new Cmd("SUPportedCLaSsifications",
                "Print information about supported dante device classifications.", PrintSupportedClassifications);
        }

        private void PrintSupportedClassifications(UserArgumentValues arguments)
        {
            foreach (var item in GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications)
            {
                // Prints the classification's name in quotes and the namespace of the driver type
                // mapped to it; nothing is printed when no classification is supported.
                Console.WriteLine("\"{0}\" = {1}", item.Key.Name, item.Value.Namespace);
            }
        }
    }
}
