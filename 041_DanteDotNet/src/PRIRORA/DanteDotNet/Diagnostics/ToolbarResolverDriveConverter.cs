/*
 * Adds a RENAME console command that takes a device name and a new name. It rejects blank names,
 * traces the change, sends a rename request to the device and reports that the request was made.
 */
using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class ToolbarResolverDriveConverter : Routing.Command
    {
        private static readonly SeverityTraceSource traceEvent = new SeverityTraceSource("RenameDeviceCommand", SourceLevels.Information);

        /// <summary>
        /// The same constant both declares the argument and reads it back, so the two cannot drift
        /// apart.
        /// </summary>
        private const string newName = "newName";

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("RENAME", "Renames a device.", CmdCallback,
                    CommonDiagnostics.MandatoryDeviceNameArg,
                    new MandatoryArgument(newName, "New name to apply to the device."));
            }
        }

        private void CmdCallback(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);
            if (device == null)
            {
                return;
            }

            string newname;
            if (!args.GetValueForArgument(newName, out newname))
            {
                return;
            }

            // IsNullOrWhiteSpace rejects null, "" and names such as "   " before any request is
            // sent.
            if (string.IsNullOrWhiteSpace(newname))
            {
                Console.WriteLine("Error: invalid name.");
                return;
            }

            // ReSharper disable once PossibleNullReferenceException - we've checked that device is not null
            string oldName = device.Names.Name;
            traceEvent.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Changing name of Dante device \"{0}\" to \"{1}\" via the command line.",
                oldName, newname);

            device.RequestRename(newname);

            // The message says "Requested" because this code does not wait for the rename to be
            // confirmed.
            Console.WriteLine("Requested rename of \"{0}\" to \"{1}\".", oldName, newname);
        }
    }
}
