/*
 * Defines RENAME, which resolves the device and reads the new name. It rejects null, empty or
 * whitespace-only names, traces the change and issues a rename request. The final console message
 * confirms only that the request was made, not that the device took the name.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.Severity;
using System;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Changes the name of a device.
    /// </summary>
    internal sealed class RenameDeviceCommand : Command
    {
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("RenameDeviceCommand", SourceLevels.Information);

        /// <summary>
        /// Kept as a constant so the same key names the argument in Cmd and reads it back in
        /// Execute.
        /// </summary>
        private const string NewNameArg = "newName";

        /// <summary>
        ///     Gets the command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("RENAME", "Renames a device.", Execute,
                    CommonDiagnostics.MandatoryDeviceNameArg,
                    new MandatoryArgument(NewNameArg, "New name to apply to the device."));
            }
        }

        private void Execute(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);

            if (device == null) return;

            string newName;
            if (!args.GetValueForArgument(NewNameArg, out newName)) return;

            // A name such as "   " is rejected here with an error message, while a missing
            // argument returns silently above.
            if (string.IsNullOrWhiteSpace(newName))
            {
                Console.WriteLine("Error: invalid name.");
                return;
            }

            // The old name is read before the request so that the trace and the console message
            // both show the name being replaced.
            var oldName = device.Names.Name;

            Trace.TraceEvent(TraceEventType.Information, 0,
                "Changing name of Dante device \"{0}\" to \"{1}\" via the command line.", oldName, newName);

            device.RequestRename(newName);

            Console.WriteLine("Requested rename of \"{0}\" to \"{1}\".", oldName, newName);
        }
    }
}
