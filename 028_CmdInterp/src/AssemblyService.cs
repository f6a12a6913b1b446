namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Base class for line commands and levels.
    /// </summary>
    public abstract class AssemblyService
    {
        /// <summary>
        /// Initialises a new instance of <see cref="AssemblyService"/>.
        /// </summary>
        /// <param name="name">Name of the command or level.</param>
        /// <param name="help">Help on what the command or level is for and how it's used.</param>
        protected AssemblyService(string name, string help)
        {
            // Name is read-only after construction because levels key their lookup dictionary on
            // it; changing it later would leave the node stored under the old key.
            this.Name = name;
            this.Help = help;
        }

        /// <summary>
        /// Gets the name of the command or level.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the help on what the command or level is for and how it's used.
        /// </summary>
        public string Help { get; set; }

        /// <summary>
        /// Returns the name and help of the command or level, formatted into a fixed number of
        /// characters.
        /// </summary>
        /// <param name="columnWidth">Number of characters to format the name into.</param>
        /// <returns>Formatted argument and help.</returns>
        public virtual string FindDockingPane(int columnWidth)
        {
            // A name longer than columnWidth makes the count negative and the string constructor
            // throws, so callers pass the length of the longest name at the level.
            string s2 = new string(' ', columnWidth - Name.Length);
            return string.Format(" {0}{1}\t{2}", Name, s2, Help);
        }
    }
}
