/*
 * Provides the RENAME console command, which asks a device to take a new name. Rename resolves the
 * device and reads the newName argument. It rejects null, empty or whitespace-only names, logs the
 * old and new names through the trace source, sends the rename request and prints a confirmation.
 */
using System.Diagnostics;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.Severity;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class RenameDeviceCommand : Command
    {
        // Constructors

        public RenameDeviceCommand()
        {
        }

        // Methods

        private void Rename(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            string newName;
            // A missing newName value makes this method return with no output of its own.
            if (!args.GetValueForArgument(NewNameArgName, out newName))
            {
                return;
            }

            // A name such as "   " is rejected here, before any request reaches the device.
            if (string.IsNullOrWhiteSpace(newName))
            {
                System.Console.WriteLine("Error: invalid name.");
                return;
            }

            // The old name is read before RequestRename, so the trace and the confirmation show
            // the name the device had when asked.
            var oldName = (device as Device).Names.Name;

            ((TraceSource)Trace).TraceEvent(
                TraceEventType.Information,
                0,
                "Changing name of Dante device \"{0}\" to \"{1}\" via the command line.",
                oldName,
                newName);

            device.RequestRename(newName);

            // Only the request is reported; nothing returned by RequestRename is read.
            System.Console.WriteLine("Requested rename of \"{0}\" to \"{1}\".", oldName, newName);
        }

        // Properties

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "RENAME",
                    "Renames a device.",
                    this.Rename,
                    CommonDiagnostics.MandatoryDeviceNameArg,
                    new MandatoryArgument(NewNameArgName, "New name to apply to the device."));
            }
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("RenameDeviceCommand", SourceLevels.Information);

        /// <summary>
        /// One constant serves both the argument definition and the lookup in Rename, so the two
        /// keys always match.
        /// </summary>
        private const string NewNameArgName = "newName";
    }
}
