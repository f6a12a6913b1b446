/*
 * Wraps one command: either a parameterless action, or an action given a CommandTree built from
 * declared argument descriptors. CleanProject runs whichever was set, skipping the second kind
 * when the tree is not Valid. ToString gives the help plus an aligned argument list.
 */
using System;
using System.Linq;
using System.Text;

namespace PRIRORA.CmdInterp {
	public class OptionsSet : FormInvoker {
		readonly ProjectDesigner action;
		readonly DomainManager argumentAction;
		readonly XmlFileHelper[] arguments;

		public OptionsSet(string name, string help, ProjectDesigner action)
			: base(name, help) {
			this.action = action;
			argumentAction = null;
			arguments = null;
		}
		public OptionsSet(string name, string help, DomainManager action, params XmlFileHelper[] arguments)
			: base(name, help) {
			this.action = null;
			argumentAction = action;
			this.arguments = arguments;
		}

		public void CleanProject() {
			if (arguments == null) {
				action();
			}
			else {
				var tree = new CommandTree(arguments);
				if (tree.Valid) {
					argumentAction(tree);
				}
			}
			Console.WriteLine();
		}

		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append(string.Format(" {0}\n\n", Help));
			if (arguments != null && arguments.Length > 0) {
				int width = arguments.OrderBy(ArgumentLength).Last().ToString().Length;
				foreach (XmlFileHelper argument in arguments) {
					builder.AppendLine(argument.ReplaceControl(width));
				}
			}
			return builder.ToString();
		}
		static int ArgumentLength(XmlFileHelper argument) {
			return argument.ToString().Length;
		}
	}
}
