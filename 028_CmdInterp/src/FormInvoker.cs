/*
 * Common base for commands and levels, holding the lookup name and the help text shown in
 * listings.
 */
namespace PRIRORA.CmdInterp {
	public abstract class FormInvoker {
		protected FormInvoker(string name, string help) {
			Name = name;
			Help = help;
		}
		public string Name { get; private set; }

		public string Help { get; set; }
		public virtual string JoinNode(int width) {
			var padding = new string(' ', width - Name.Length);
			return string.Format(" {0}{1}\t{2}", Name, padding, Help);
		}
	}
}
