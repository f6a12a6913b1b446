using System.Collections.Generic;
using System.Globalization;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    ///     An abstract class for exposing basic info on all commands and levels.
    /// </summary>
    public abstract class LineInfo
    {
        /// <summary>
        ///     Hook for some external type of registration.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="names"></param>
        /// <param name="values"></param>
        internal abstract bool RegisterPath(List<string> path, List<string> names, Dictionary<string, string> values);

        /// <param name="name">The name of the object.</param>
        /// <param name="help">Help string for object.</param>
        protected LineInfo(string name, string help)
        {
            Name = name;
            Help = help;
        }

        /// <summary>
        ///     Returns the Name of the command or level.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        ///     Returns the help string for the command or table.
        /// </summary>
        public string Help { get; private set; }


        public override string ToString()
        {
            return Name;
        }


        /// <summary>
        /// Renders one help line as a leading space, the padded name, a tab and the help text,
        /// using invariant culture.
        /// </summary>
        public virtual string OrderStore(int width)
        {
            var text = ToString();

            // Pads the name to the shared column width so help text lines up; throws
            // ArgumentOutOfRangeException if the name is longer than the width, so the width must
            // be at least the longest name.
            var padding = new string(' ', width - text.Length);

            return string.Format(CultureInfo.InvariantCulture, " {0}{1}\t{2}", text, padding, Help);
        }
    }
}
