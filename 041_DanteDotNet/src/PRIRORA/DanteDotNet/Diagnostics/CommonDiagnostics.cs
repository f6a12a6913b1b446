/*
 * Shares the device name argument, its name constant and the mandatory argument built from it
 * across the commands.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    public class CommonDiagnostics
    {
        public const string DeviceNameArgName = "device name";

        public static readonly MandatoryArgument MandatoryDeviceNameArg =
          new MandatoryArgument(DeviceNameArgName, "Name of the device");

    }
}
