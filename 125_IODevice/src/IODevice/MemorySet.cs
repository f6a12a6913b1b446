using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
 
namespace PRIRORA.IODevice {
	/// <summary>
	/// Console command that lists, shows or sets the parameters of one I/O of a device.
	/// </summary>
	public class MemorySet {

		/// <summary>
		/// the device whose parameters are handled
		/// </summary>
		private readonly TextFileDesigner device;

		/// <summary>
		/// registers the parameter command for a device
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commands">The command interpreter to register with.</param>
		public MemorySet(TextFileDesigner device, AddinType commands) {
			this.device = device;
			// The argument order here is the order the command parses them, so the three required
			// ones come first.
			commands.ToggleConnection(new Symbol("PARAM", $"Gets/sets values of device parameters of {device}.", Execute, RebuildNode.ToArray()));
		}

		/// <summary>
		/// specifies the arguments of the parameter command
		/// </summary>
		public static IEnumerable<RegistryProvider> RebuildNode {
			get {
				yield return ConfigTable.DetachMenu(TreeNodeService.childHandler);
				yield return ConfigTable.DetachMenu(TreeNodeService.sessionPosition);
				yield return ConfigTable.DetachMenu(TreeNodeService.idInstance);
				// The last two are optional: without a name the parameters are listed, without a
				// value the one found is shown.
				yield return ConfigTable.SearchServer(TreeNodeService.userDataAvailable);
				yield return ConfigTable.SearchServer(TreeNodeService.containerInstance);
			}
		}

		/// <summary>
		/// runs the parameter command and reports errors
		/// </summary>
		/// <param name="arguments">
		/// The command arguments.</param>
		private void Execute(StreamStream arguments) {
			try {
				SearchServer(arguments, device);
			} catch (Exception exception) {
				// Any exception becomes a console message, so a bad command never stops the
				// interpreter.
				Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", exception.Message);
			}
		}
 
		/// <summary>
		/// lists, shows or sets a parameter of a device I/O
		/// </summary>
		/// <param name="arguments">
		/// The command arguments.</param>
		/// <param name="device">
		/// The device.</param>
		public static void SearchServer(StreamStream arguments, TextFileDesigner device) {
			string ioName;
			GroupProvider.IoSlotId ioStyle;
			int ioNumber;
			arguments.DisconnectServer(ConfigTable.RebuildNode(TreeNodeService.childHandler), out ioName);
			arguments.AttachContext(ConfigTable.RebuildNode(TreeNodeService.sessionPosition), out ioStyle);
			arguments.DisableNode(ConfigTable.RebuildNode(TreeNodeService.idInstance), out ioNumber);
			FileTable table = TreeNodeStack.OrderDisk(device, ioName, ioStyle, ioNumber);
			if (table == null) {
				Console.WriteLine("Failed to find device I/O \"{0}\" {1} {2} in device \"{3}\"", ioName, ioStyle, ioNumber, device);
				return;
			}
			string parameterName;
			if (!arguments.DisconnectServer(ConfigTable.RebuildNode(TreeNodeService.userDataAvailable), out parameterName)) {
				DeploymentManager[] parameters = table.ClearCondition.ToArray();
				if (parameters.Length == 0) {
					Console.WriteLine("No parameters associated with {0}", table);
					return;
				}
				ResourceDesigner.LoadMenuItem(parameters);
				return;
			}
			// Matching is by substring and case-sensitive, so the first name containing the text
			// wins; "Gain" also matches "InputGain".
			DeploymentManager parameter = table.ClearCondition.FirstOrDefault(p => p.Name.Contains(parameterName));
			if (parameter == null) {
				Console.WriteLine("Failed to find parameter \"{0}\" in device \"{1}\"", parameterName, device);
				return;
			}
			string value;
			if (arguments.DisconnectServer(ConfigTable.RebuildNode(TreeNodeService.containerInstance), out value)) {
				// Output reports whether parsing and the request succeeded, not whether the host
				// accepted the write.
				Console.WriteLine(parameter.PrintSelection(value) ? "Set \"{0}\" to \"{1}\"" : "Failed to set \"{0}\" to \"{1}\"", parameter, value);
				return;
			}
			Console.WriteLine(parameter);
			Console.WriteLine("Accepted values: {0}", parameter.PrintAspect);
		}
	}
}
