using PRIRORA.CmdInterp;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice.Diagnostics
{
    public static class Extensions
    {
        /// <summary>Adds diagnostics commands to view and set parameters to a device host</summary>
        /// <param name="deviceIOHost">Host to add commands to</param>
        /// <param name="cmdLevel">The <see cref="CmdLevel"/> to add commands to</param>
        public static void AddCommands(this IHasDeviceIO deviceIOHost, CmdLevel cmdLevel)
        {
            // The command objects are not kept. They are constructed only for their side effect of
            // registering on cmdLevel.
            var dummy = new DeviceParameterCommand(deviceIOHost, cmdLevel);
            var dummy2 = new IntegrityCheckCommand(deviceIOHost, cmdLevel);
        }
    }
}
