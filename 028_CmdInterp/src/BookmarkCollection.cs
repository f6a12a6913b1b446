/*
 * Abstract base for a named parameter with help text. Subclasses implement QuoteControl over
 * token, message and value collections, and JoinPage formats one aligned help line.
 */
namespace PRIRORA.CmdInterp
{
    public abstract class BookmarkCollection
    {
        private string name;

        private string help;

        protected BookmarkCollection(string name, string help)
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

            private set => help = value;
        }

        public override string ToString() => Name;

        internal abstract bool QuoteControl(System.Collections.Generic.List<string> tokens, System.Collections.Generic.List<string> messages, System.Collections.Generic.Dictionary<string, string> values);

        public virtual string JoinPage(int width)
        {
            // Uses ToString rather than Name, so a subclass that overrides ToString changes both
            // the shown text and its padding. The width must be at least that length.
            string a = ToString();
            string b = new string(' ', width - a.Length);
            return string.Format(" {0}{1}\t{2}", a, b, Help);
        }
    }
}
