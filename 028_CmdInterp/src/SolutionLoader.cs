/*
 * Base for a named command argument with help text; subclasses implement JoinAspect, and
 * UnregisterEditor prints one aligned help line.
 */
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
	public abstract class SolutionLoader
	{
		public string Name { get; private set; }
		public string Help { get; private set; }

		internal abstract bool JoinAspect(List<string> arguments, List<string> others, Dictionary<string, string> values);

		protected SolutionLoader(string name, string help)
		{
			Name = name;
			Help = help;
		}

		public override string ToString()
		{
			return this.Name;
		}

		public virtual string UnregisterEditor(int width)
		{
			string text = ToString();
			// The width must be at least the name's length, since a negative count makes the
			// string constructor throw; width 8 with "size" adds 4 spaces.
			string padding = new string(' ', width - text.Length);

			return string.Format(" {0}{1}\t{2}", text, padding, Help);
		}
	}
}
