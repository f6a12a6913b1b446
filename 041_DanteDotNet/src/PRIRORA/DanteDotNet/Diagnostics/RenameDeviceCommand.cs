/*
 * Renames an existing routing device from the console. Once the device is found and the new name
 * is read and checked for being non-blank, the old and new names are traced and a rename request
 * is sent to the device.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class RenameDeviceCommand : Command
    {
        const string NewNameArgument = "newName";

        static readonly SeverityTraceSource Trace = new SeverityTraceSource(
            "RenameDeviceCommand",
            SourceLevels.Information);

        public RenameDeviceCommand()
        { }

        public override Cmd Cmd => new Cmd(
            "RENAME",
            "Renames a device.",
            Execute,
            CommonDiagnostics.MandatoryDeviceNameArg,
            new MandatoryArgument(NewNameArgument, "New name to apply to the device."));

        void Execute(UserArgumentValues args)
        {
            RoutingDevice device = GetExistingDeviceFromArg(args);
            if (device == null)
                return;

            if (!args.GetValueForArgument(NewNameArgument, out string newName))
                return;
            // Empty or whitespace-only names are refused before anything is logged or requested.
            if (string.IsNullOrWhiteSpace(newName))
            {
                Console.WriteLine("Error: invalid name.");
                return;
            }

            // The current name is read before the request so that the trace and the console line
            // show the name the device had when the command ran.
            string existingName = device.Names.Name;
            Trace.TraceEvent(TraceEventType.Information, 0,
                "Changing name of Dante device \"{0}\" to \"{1}\" via the command line.",
                existingName, newName);

            device.RequestRename(newName);
            // The console line reports only that the request was made; the outcome of the rename
            // is not checked here.
            Console.WriteLine(@"Requested rename of ""{0}"" to ""{1}"".", existingName, newName);
        }
    }
}
