/*
 * Implements the RENAME command. It resolves a device, reads the new name, rejects null or
 * whitespace names with a console error, and asks the device to rename itself. The old name is
 * read before the request so the log and the confirmation show both names.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Encapsulates asynchronously renaming a Dante device.
    internal sealed class NodeStack : Command
    {
        #region Private class data

        private static readonly SeverityTraceSource keywordsList = new SeverityTraceSource("RenameDeviceCommand");

        #endregion

        /// <summary>
        /// The same constant is the argument's name in Cmd and the key read in ConnectPage, which
        /// keeps the definition and the lookup matched.
        /// </summary>
        private const string firstFilter = "newName";

        #region Private instance methods

        private void ConnectPage(UserArgumentValues outputCollection)
        {
            var device = GetExistingDeviceFromArg(outputCollection);

            if (device == null)
                return;

            if (!outputCollection.GetValueForArgument(firstFilter, out string newName))
                return;

            if (String.IsNullOrWhiteSpace(newName))
            {
                Console.WriteLine("Error: invalid name.");
                return;
            }

            // Read before RequestRename, so the messages show the name the device had when the
            // request was made.
            string originalName = device.Names.Name;

            keywordsList.TraceInformation("Changing name of Dante device \"{0}\" to \"{1}\" via the command line.", originalName, newName);

            device.RequestRename(newName);

            // The message reports only that the request was issued; the outcome of RequestRename
            // is not checked here.
            Console.WriteLine("Requested rename of \"{0}\" to \"{1}\".", originalName, newName);
        }

        #endregion

        #region ICommand implementation

        public override Cmd Cmd => new Cmd("RENAME", "Renames a device.", ConnectPage, CommonDiagnostics.MandatoryDeviceNameArg, new MandatoryArgument(firstFilter, "New name to apply to the device."));

        #endregion
    }
}
