/*
 * Provides a console command that prints each supported Dante device classification from the
 * global driver factory. Each appears on its own line as the quoted key name followed by the
 * Namespace of its value.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Diagnostics;

// ReSharper disable once CheckNamespace
namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(IDeviceCommand))]
    internal sealed class SupportedClassificationsCommand : IDeviceCommand
    {
        public CmdBase BuildCmd()
        {
            return new Cmd(
                @"SUPportedCLaSsifications",
                @"Print information about supported dante device classifications.",
                Execute);
        }

        /// <summary>
        /// The arguments are never read, because the command declares none.
        /// </summary>
        private void Execute(UserArgumentValues arguments)
        {
            foreach (var classification in GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications)
            {
                Console.WriteLine(@"""{0}"" = {1}", classification.Key.Name, classification.Value.Namespace);
            }
        }
    }
}
