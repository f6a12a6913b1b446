/*
 * Base for command argument descriptors. Subclasses take their value from a list into a name-keyed
 * result and choose their display text, which ReplaceControl pads to a column width before the
 * help.
 */
using System.Collections.Generic;

namespace PRIRORA.CmdInterp {
	public abstract class XmlFileHelper {
		protected XmlFileHelper(string name, string help) {
			Name = name;
			Help = help;
		}
		public string Name { get; private set; }

		public string Help { get; private set; }
		public override string ToString() {
			return Name;
		}
		public virtual string ReplaceControl(int width) {
			string text = ToString();
			var padding = new string(' ', width - text.Length);
			return string.Format(" {0}{1}\t{2}", text, padding, Help);
		}
		internal abstract bool NavigateWindow(List<string> values, List<string> options, Dictionary<string, string> result);
	}
}
