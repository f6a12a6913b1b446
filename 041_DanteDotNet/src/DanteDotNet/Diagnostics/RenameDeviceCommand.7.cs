using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    // Renames a device
    internal sealed class RenameDeviceCommand :
        Command
    {
        public RenameDeviceCommand()
        {
        }

        // The command trace source
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
            typeof(RenameDeviceCommand).Name, SourceLevels.Information);

        // Returns a command whose registration identifies us as a command handler for the command line
        public override Cmd Cmd
        {
            // Returns our command spec
            get
            {
                // Return a command intended for renaming Dante devices
                return new Cmd("RENAME",
                    "Renames a device.", RenameDevice, new[]
                    {
                    CommonDiagnostics.MandatoryDeviceNameArg,
                    new MandatoryArgument(newNameArgName, "New name to apply to the device.")
                     });
            }
        }

        // The name of the argument holding the name to which the device is to be changed
        private const string newNameArgName = "newName";

        // Called when our command string matches and the user is ready to
        // provide 0 or more argument values
        private void RenameDevice(UserArgumentValues args)
        {
            // Recover the device named by the command line
            RoutingDevice loadedDevice = GetExistingDeviceFromArg(args);
            // No message here; the helper that reads the argument reports its own errors.
            if (loadedDevice == null)
                return;

            // Get the new name
            string newName;
            if (!args.GetValueForArgument(newNameArgName, out newName))
                return;

            // Empty or whitespace-only names are rejected before any request is sent.
            if (string.IsNullOrWhiteSpace(newName))
            {
                Console.WriteLine("Error: invalid name.");
                return;
            }

            // Store the old name
            string oldName = loadedDevice.Names.Name;
            // The old name is captured before the request so the log and console show the name
            // being replaced.
            trace.TraceEvent(TraceEventType.Information, 0,
                    "Changing name of Dante device \"{0}\" to \"{1}\" via the command line.",
                    oldName, newName);
            // Only a request; the console message says "requested" because the rename is not
            // confirmed here.
            loadedDevice.RequestRename(newName);
            Console.WriteLine("Requested rename of \"{0}\" to \"{1}\".",
                oldName, newName);
        }
    }
}
