using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// The Toolbox base class holding only a name and help text
    /// Use with a TOC in a Helpsystem
    /// </summary>
    public abstract class ToolboxQueue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CmdInterp.ToolboxQueue"/> class.
        /// </summary>
        /// <param name="theName">The name.</param>
        /// <param name="theHelp">The help.</param>
        protected ToolboxQueue(string theName, string theHelp)
        {
            // Name and Help are only set here, so an item keeps the same name for its whole life.
            Name = theName;
            Help = theHelp;
        }

        /// <summary>
        /// Gets or sets the name of the command.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the help.
        /// </summary>
        /// <value>The help.</value>
        public string Help { get; private set; }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="CmdInterp.ToolboxQueue"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="CmdInterp.ToolboxQueue"/>.</returns>
        public override string ToString()
        {
            // Padding and ordering by name length both rely on ToString returning the name.
            return Name;
        }

        /// <summary>
        /// Produce output for a generalized TOC - takes indentation level and leading space which pads to the longest name at each level
        /// </summary>
        /// <returns>The outline.</returns>
        /// <param name="a_length">A length.</param>
        public virtual string ChangeMemory(int a_length)
        {
            var name = ToString();
            // The pad width must be at least the name's length: a shorter width makes the count
            // negative and the string constructor throws ArgumentOutOfRangeException. With width 8
            // and name "Run", five spaces follow the name.
            var tmpSpace = new string(' ', a_length - name.Length);

            // The leading space and the tab after the padded name keep every help text at one
            // level starting in the same column.
            return string.Format(" {0}{1}\t{2}", name, tmpSpace, Help);
        }

        /// <summary>
        /// Produce the structure of this Toolbox - if any.
        /// </summary>
        /// <param name="cur_categories">Current categories in the command tree.</param>
        /// <param name="all_entries">All entries.</param>
        /// <param name="completion_struct">Completion entries.</param>
        internal abstract bool ListBuilder(List<string> cur_categories, List<string> all_entries, Dictionary<string, string> completion_struct);
    }
}
