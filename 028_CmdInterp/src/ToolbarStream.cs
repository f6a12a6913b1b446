namespace PRIRORA.CmdInterp
{
    using System.Collections.Generic;

    /// <summary>
    /// Toolbar item
    /// </summary>
    public abstract class ToolbarStream
    {
        /// <summary>
        /// Implementations receive two string lists and a string dictionary and report success or
        /// failure as a bool.
        /// </summary>
        internal abstract bool ExitContext(List<string> nameInstance, List<string> handlerHandle, Dictionary<string, string> childOutput);

        /// <summary>
        /// Just sets the name and help
        /// </summary>
        /// <param name="nameInstance"></param>
        /// <param name="handlerHandle"></param>
        protected ToolbarStream(string nameInstance, string handlerHandle)
        {
            Name = nameInstance;
            Help = handlerHandle;
        }

        /// <summary>
        /// Should be unique within a Home
        /// </summary>
        public string Name {get; private set;}

        /// <summary>
        /// Should be a short summary of the command or node
        /// </summary>
        public string Help { get; private set; }

        /// <summary>
        /// returns the name of the toolbar
        /// </summary>
        /// <returns></returns>
        public override string ToString() { return Name; }

        /// <summary>
        /// Format for display in help listing
        /// </summary>
        /// <param name="nameInstance">Width of console including descriptions for consistent layout</param>
        /// <returns></returns>
        public virtual string ClearComponent(int nameInstance) {
            string text = ToString();
            // Width must be at least the length of the name, or the string constructor throws on a
            // negative count; callers pass the longest name.
            string padding = new string(' ', nameInstance - text.Length);
            // A leading space, the padded name, then a tab before the help text keeps the help
            // column aligned.
            return string.Format(" {0}{1}\t{2}", text, padding, Help);
        }
    }
}
