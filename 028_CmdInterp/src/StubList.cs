namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Toolbar item
    /// </summary>
    public abstract class StubList
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nameInstance">menu entry name</param>
        /// <param name="handlerHandle">Basic help description</param>
        protected StubList(string nameInstance, string handlerHandle)
        {
            Name = nameInstance;
            Help = handlerHandle;
        }

        /// <summary>
        /// Should be unique within a Home
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Should be a short summary of the command or node
        /// </summary>
        public string Help { get; set; }

        /// <summary>
        /// Format for display in help listing
        /// </summary>
        /// <param name="nameInstance">Width of console including descriptions for consistent layout</param>
        /// <returns></returns>
        public virtual string SortForm(int nameInstance)
        {
            // Throws if width is less than the name length; ShowHelp passes the longest name at
            // the level.
            string padding = new string(' ', nameInstance - Name.Length);
            return string.Format(" {0}{1}\t{2}", Name, padding, Help);
        }
    }
}
