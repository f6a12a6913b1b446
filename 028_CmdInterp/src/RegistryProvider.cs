using System;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Holds information about an argument such as it's name, whether it is 
    /// mandatory and whether it has a default.
    /// </summary>
    public abstract class RegistryProvider
    {
        /// <summary>
        /// Initialises a new instance of <see cref="RegistryProvider"/>
        /// </summary>
        /// <param name="name">Name of the argument.</param>
        /// <param name="help">Help on what the argument is for, and how it is used.</param>
        protected RegistryProvider(string name, string help)
        {
            // Name and Help are fixed here; derived argument types have already formatted the help
            // before it reaches this constructor.
            this.Name = name;
            this.Help = help;
        }

        /// <summary>
        /// Gets name of the argument.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets help on what the argument is for and how it is used.
        /// </summary>
        public string Help { get; private set; }

        /// <summary>
        /// Checks whether the argument can be found in the list provided and, in 
        /// some cases, moves it to the dictionary.
        /// </summary>
        /// <param name="args">Arguments to check.</param>
        /// <param name="remaining">Arguments that have not yet been found (and removed 
        /// from the front of that list as they are found.</param>
        /// <param name="resolved">Dictionary of arguments that have been resolved.</param>
        /// <returns>True if the argument was found.</returns>
        internal abstract bool SearchServer(List<string> args, List<string> remaining, Dictionary<string, string> resolved);

        /// <summary>
        /// Gets a String representation of the argument.
        /// </summary>
        /// <returns>String representation of the argument.</returns>
        public override string ToString()
        {
            // Subclasses override this to wrap the name in brackets, and OrderDisk pads whatever
            // this returns, so the padding follows the bracketed length.
            return Name;
        }

        /// <summary>
        /// Returns the argument and its help, formatted into a fixed number of
        /// characters.
        /// </summary>
        /// <param name="columnWidth">Number of characters to format the name into.</param>
        /// <returns>Formatted argument and help.</returns>
        public virtual string OrderDisk(int columnWidth)
        {
            string s = ToString();
            string s2 = new string(' ', columnWidth - s.Length);
            return string.Format(" {0}{1}\t{2}", s, s2, Help);
        }
    }
}
