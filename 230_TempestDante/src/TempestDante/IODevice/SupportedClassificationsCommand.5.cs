/*
 * Defines a console command that prints each device classification the global driver factory
 * supports, together with the namespace of the driver type mapped to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(PRIRORA.TempestDante.IODevice.Diagnostics.IDeviceCommand))]
    internal sealed class SupportedClassificationsCommand : PRIRORA.TempestDante.IODevice.Diagnostics.IDeviceCommand
    {
        public SupportedClassificationsCommand() {}
        public PRIRORA.CmdInterp.CmdBase BuildCmd() => new PRIRORA.CmdInterp.Cmd("SUPportedCLaSsifications", "Print information about supported dante device classifications.", PrintSupportedClassifications);
        private void PrintSupportedClassifications(PRIRORA.CmdInterp.UserArgumentValues args)
        {
            foreach (KeyValuePair<Classification, Type> entry in GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications)
                Console.WriteLine("\"{0}\" = {1}", entry.Key.Name, entry.Value.Namespace);
        }
    }
}
