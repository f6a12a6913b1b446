using System.Globalization;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Base class for defining command
    /// </summary>
    /// <remarks>
    /// Useful when multiple CommandTables are supported by the same type of commands.
    /// </remarks>
    public abstract class IconInfo
    {
        /// <param name="name">The name of the object.</param>
        /// <param name="help">Help string for object.</param>
        protected IconInfo(string name, string help)
        {
            Name = name;
            Help = help;
        }

        public string Name { get; private set; }

        public string Help { get; set; }

        /// <summary>
        /// Generate a string from the command.
        /// </summary>
        /// <param name="width"></param>
        /// <remarks>
        /// Used to print commands that execute commands.
        /// </remarks>
        public virtual string AllocateCommand(int width)
        {
            // Width must be at least the name length, or the padding constructor throws; with
            // width 6 and name "Quit", two spaces are added.
            var padding = new string(' ', width - Name.Length);

            return string.Format(CultureInfo.InvariantCulture, " {0}{1}\t{2}", Name, padding, Help);
        }
    }
}
