/*
 * Handles the RENAME console command. It takes an existing device and a new name, refuses blank or
 * whitespace-only names, writes the change to a trace source and asks the device to rename itself.
 * The old name is read before the request, so the trace and console messages both show the name in
 * use at that moment.
 */
using System;
using System.Diagnostics;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.Severity;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class RenameDeviceCommand : Command
    {
        public RenameDeviceCommand() { }

        /// <summary>
        /// Argument name used both in the Cmd declaration and in the value lookup, so the two stay
        /// in step.
        /// </summary>
        private const string NewName = "newName";

        private static readonly SeverityTraceSource trace = 
            new SeverityTraceSource("RenameDeviceCommand", SourceLevels.Information);

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "RENAME", "Renames a device.", 
                    HandleCommand, CommonDiagnostics.MandatoryDeviceNameArg,
                    new MandatoryArgument(NewName, "New name to apply to the device."));
            }
        }

        private void HandleCommand(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);
            if (device == null)
            {
                return;
            }

            string newValue;
            // A failed lookup ends the command with no rename requested.
            if (!args.GetValueForArgument(NewName, out newValue))
            {
                return;
            }

            // For example, "   " is rejected with an error message, while " Amp " passes unchanged
            // with its spaces.
            if (string.IsNullOrWhiteSpace(newValue))
            {
                Console.WriteLine("Error: invalid name.");
                return;
            }

            string oldName = device.Names.Name;

            trace.TraceEvent(
                TraceEventType.Information, 0,
                "Changing name of Dante device \"{0}\" to \"{1}\" via the command line.",
                oldName, newValue);

            device.RequestRename(newValue);

            Console.WriteLine("Requested rename of \"{0}\" to \"{1}\".", oldName, newValue);
        }
    }
}
