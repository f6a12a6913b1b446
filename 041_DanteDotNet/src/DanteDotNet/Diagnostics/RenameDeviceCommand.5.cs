/*
 * Implements RENAME, which checks the new name, asks an existing device to rename itself, and logs
 * and prints the change.
 */
using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.Severity;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	sealed class RenameDeviceCommand : Command
	{
		static readonly SeverityTraceSource trace = new SeverityTraceSource("RenameDeviceCommand", SourceLevels.Information);

		const string newNameArgName      = "newName";

		public override Cmd Cmd
		{
			get
			{
				return new Cmd("RENAME",  "Renames a device.", Execute, CommonDiagnostics.MandatoryDeviceNameArg, new MandatoryArgument(newNameArgName, "New name to apply to the device."));
			}
		}

		void Execute(UserArgumentValues args)
		{
			var device = GetExistingDeviceFromArg(args);
			if(device == null) return;

			string newName;
			if(!args.GetValueForArgument(newNameArgName, out newName)) return;
			// A null, empty or whitespace-only name is rejected here, before any rename request
			// reaches the device.
			if(String.IsNullOrWhiteSpace(newName))
			{
				Console.WriteLine("Error: invalid name.");
				return;
			}

			// The old name is read before RequestRename, so the trace and the console message both
			// show the name the device had when the command ran.
			var oldName = device.Names.Name;
			trace.TraceEvent(TraceEventType.Information, 0, "Changing name of Dante device \"{0}\" to \"{1}\" via the command line.", oldName, newName);
			device.RequestRename(newName);
			Console.WriteLine("Requested rename of \"{0}\" to \"{1}\".", oldName, newName);
		}		
	}
}
