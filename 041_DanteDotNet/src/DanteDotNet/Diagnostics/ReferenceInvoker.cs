/*
 * Console command CLOSE that looks up an already open device named by the mandatory device-name
 * argument, disposes it and reports which device was closed.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using PRIRORA.CmdInterp;

    internal sealed class ReferenceInvoker : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        public override Cmd Cmd =>
            new Cmd(
                "CLOSE",
                "Close an open connection to a device",
                CloseDevice,
                PRIRORA.DanteDotNet.Diagnostics.CommonDiagnostics.MandatoryDeviceNameArg);

        private void CloseDevice(UserArgumentValues arguments)
        {
            // The var pattern always matches, so this is only a null check. When no existing
            // device is found, the handler returns without printing anything itself.
            if (GetExistingDeviceFromArg(arguments) is var device &&
                device == null)
            {
                return;
            }

            // The name is captured before Dispose so the message does not read from the disposed
            // device.
            var actualDeviceName = device.Names.Name;
            device.Dispose();

            Console.WriteLine(@"Successfully closed connection to ""{0}"".", actualDeviceName);
        }
    }
}
