/*
 * Abstract base for a named entry with help text, which formats itself as one aligned line of a
 * help listing.
 */
namespace PRIRORA.CmdInterp
{
    public abstract class AssemblyDesigner
    {
        private string name;

        private string help;

        protected AssemblyDesigner(string name, string help)
        {
            Name = name;
            Help = help;
        }

        public string Name
        {
            get => name;

            private set => name = value;
        }

        public string Help
        {
            get => help;

            set => help = value;
        }

        public virtual string OrderSymbol(int width)
        {
            // The gap is width minus Name.Length, so width must be at least the name's length or
            // the string constructor throws.
            string a = new string(' ', width - Name.Length);
            return string.Format(" {0}{1}\t{2}", Name, a, Help);
        }
    }
}
