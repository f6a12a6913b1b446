/*
 * Abstract base for a named entry with help text: Name is fixed at construction, Help can change
 * later, and AddDockingPane formats one padded help row.
 */
namespace PRIRORA.CmdInterp
{
    public abstract class NetworkScope
    {
        string name;
        string help;

        protected NetworkScope(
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
            set { help = value; }
        }

        public virtual string AddDockingPane(int maxNameLength)
        {
            // A maxNameLength shorter than Name gives a negative count, and the string constructor
            // throws.
            var padding = new string(' ', maxNameLength - Name.Length);
            return string.Format(" {0}{1}\t{2}", Name, padding, Help);
        }
    }
}
