using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Implementation of a Dante command.
    /// </summary>
    internal sealed class CloseCommand : Command
    {
        #region Dante command

        // ReSharper disable once EmptyConstructor
        public CloseCommand() { }

        /// <summary>
        /// The help text, argument list etc that identifies this command to the user.
        /// </summary>
        public override Cmd Cmd => new Cmd(
            "CLOSE",
            "Close an open connection to a device",
            Close,
            CommonDiagnostics.MandatoryDeviceNameArg);

        /// <summary>
        /// The action to carry out when the user requests generation of a connection CLOSE.
        /// This happens when the Dante device name matches the command's user argument.
        /// </summary>
        /// <param name="values">Command argument values supplied by the user.</param>
        private void Close(UserArgumentValues values)
        {
            // A null device means the name did not resolve, and the command stops.
            SolteRen.Routing.Device device = GetExistingDeviceFromArg(values);
            if (device == null)
            {
                return;
            }

            // The name is read before Dispose, so the message never touches the device after it is
            // closed.
            string name = device.Names.Name;
            device.Dispose();

            System.Console.WriteLine("Successfully closed connection to \"{0}\".", (object) name);
        }

        #endregion
    }
}
