/*
 * Console command that renames an existing routing device after checking that the new name is
 * neither empty nor whitespace. It traces the change, sends a rename request and prints that the
 * request was made.
 */
using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class RenameDeviceCommand : Command
    {
        private const string newNameArg = "newName";

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(RenameDeviceCommand), SourceLevels.Information);


        public override Cmd Cmd => new Cmd("RENAME", "Renames a device.", Execute, CommonDiagnostics.MandatoryDeviceNameArg, new MandatoryArgument(newNameArg, "New name to apply to the device."));


        private void Execute(UserArgumentValues args)
        {
            RoutingDevice? device = GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            if (!args.GetValueForArgument(newNameArg, out string newName))
            {
                return;
            }

            // Whitespace-only input such as "   " is rejected here, before any trace entry or
            // request.
            if (string.IsNullOrWhiteSpace(newName))
            {
                Console.WriteLine("Error: invalid name.");

                return;
            }


            // The old name is captured before RequestRename so that the trace and console messages
            // show the name the device had when the request was issued.
            string oldName = device.Names.Name;
            trace.TraceInformation("Changing name of Dante device \"{0}\" to \"{1}\" via the command line.", oldName, newName);
            device.RequestRename(newName);
            Console.WriteLine("Requested rename of \"{0}\" to \"{1}\".", oldName, newName);
        }
    }
}
