/*
 * Abstract base for a subcommand definition with a name and help text, both set only at
 * construction. Derived types implement ListView over argument lists and named values.
 * CleanFunction builds a padded help row from ToString, so overriding ToString changes the shown
 * name and the width PaneEventArgs computes.
 */
namespace PRIRORA.CmdInterp
{
    using System.Collections.Generic;

    public abstract class StubContext
    {
        string name;
        string help;

        protected StubContext(
            string name,
            string help)
        {
            this.Name = name;
            this.Help = help;
        }

        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        public string Help
        {
            get { return help; }
            private set { help = value; }
        }

        public override string ToString()
        {
            return Name;
        }

        internal abstract bool ListView(
            List<string> arguments,
            List<string> remainder,
            Dictionary<string, string> namedValues);

        public virtual string CleanFunction(int maxNameLength)
        {
            var name = ToString();
            // A width shorter than the name gives a negative count, and the string constructor
            // throws.
            var padding = new string(' ', maxNameLength - name.Length);
            return string.Format(" {0}{1}\t{2}", name, padding, Help);
        }
    }
}
