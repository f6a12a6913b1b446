/*
 * Implements RENAME. It resolves the device, reads the newName argument, rejects empty or
 * whitespace-only names, then logs the change, sends the rename request and prints it. The printed
 * line confirms only that a rename was requested, not that the device applied it.
 */
using System;
using System.Diagnostics;
using SolteRen;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class EditorEventArgs : Command
    {
        private static readonly SeverityTraceSource uriAvailable = new SeverityTraceSource("RenameDeviceCommand", SourceLevels.Information);

        public EditorEventArgs()
        {
            
        }

        /// <summary>
        /// The same constant names the argument in Cmd and looks it up in EnableDeployment, so the
        /// two always match.
        /// </summary>
        private const string managerID = "newName";

        public override Cmd Cmd
        {
            get { return new Cmd("RENAME", "Renames a device.", EnableDeployment, CommonDiagnostics.MandatoryDeviceNameArg, new MandatoryArgument(managerID, "New name to apply to the device.")); }
        }

        private void EnableDeployment(UserArgumentValues args)
        {
            RoutingDevice device = GetExistingDeviceFromArg(args);
            if (device == null)
                return;

            string newName;
            if (!args.GetValueForArgument(managerID, out newName))
                return;

            if (string.IsNullOrWhiteSpace(newName))
            {
                Console.WriteLine("Error: invalid name.");
                return;
            }

            // Captured before the request so the log and the output show the name the device had
            // at that moment.
            string existingName = device.Names.Name;

            uriAvailable.TraceEvent(TraceEventType.Information, 0, "Changing name of Dante device \"{0}\" to \"{1}\" via the command line.", existingName, newName);
            device.RequestRename(newName);
            Console.WriteLine("Requested rename of \"{0}\" to \"{1}\".", existingName, newName);
        }
    }
}
