using System.Runtime.CompilerServices;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using Client = PRIRORA.DanteDotNet.ConMon.Client;

// The device commands of WelveZo.Device.Diagnostics derive from Command and are composed into the same level.
[assembly: InternalsVisibleTo("WelveZo.Device.Diagnostics")]

namespace PRIRORA.WelveZo.Diagnostics
{
    /// <summary>
    /// Base of the PRIRORA vendor diagnostic commands: each builds its interpreter command, and all
    /// share the operation and device arguments and the diagnostic ConMon client they send through.
    /// </summary>
    internal abstract class Command
    {
        /// <summary>
        /// Name under which the typed operation name is read back.
        /// </summary>
        protected const string OperationNameArgumentName = "operation";

        /// <summary>
        /// Name under which the typed destination device name is read back.
        /// </summary>
        protected const string DestinationDeviceNameArgumentName = "device name";

        protected static readonly MandatoryArgument MandatoryOperationNameArgument =
            new MandatoryArgument(OperationNameArgumentName, "Operation, or part of its name (see OPerations)");

        protected static readonly MandatoryArgument MandatoryDeviceNameArgument =
            new MandatoryArgument(DestinationDeviceNameArgumentName, "Name of the destination device");

        protected static readonly SwitchValueArgument SwitchedDeviceNameArgument =
            new SwitchValueArgument('d', DestinationDeviceNameArgumentName, "Name of the destination device; omit to send to every device");

        /// <summary>
        /// The ConMon client of the Dante diagnostics; null until one is available.
        /// </summary>
        protected static Client ConMonClient => DiagnosticClientProvider.Instance.Client;

        /// <summary>
        /// The command to add to the PRIRORA level of the interpreter.
        /// </summary>
        public abstract CmdBase BuildCmd { get; }
    }
}
