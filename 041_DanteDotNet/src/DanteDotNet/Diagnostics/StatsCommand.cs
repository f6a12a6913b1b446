/*
 * Defines STats, which resolves the named device and calls its Stats method. This command writes
 * nothing itself when the device cannot be resolved.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Prints statistics about routing API requests.
    /// </summary>
    internal sealed class StatsCommand : Command
    {
        /// <summary>
        ///     Gets the command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("STats", "routing request stats", Execute,
                    CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);

            // The null-conditional call skips Stats when GetExistingDeviceFromArg returns null.
            device?.Stats();
        }
    }
}
