using System;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// A mandatory argument to a command.
    /// Formats the help string passed to it with the format objects passed to it.
    /// </summary>
    public class MenuItemResolver : RegistryProvider
    {
        /// <summary>
        /// Initialises a new instance of <see cref="MenuItemResolver"/>.
        /// </summary>
        /// <param name="name">Argument name.</param>
        /// <param name="help">Help on what the argument is for and how to use it.</param>
        /// <param name="args">Format objects for help.</param>
        public MenuItemResolver(string name, string help, params object[] args)
            : base(name, string.Format(help, args))
        {
        }

        #region Methods

        /// <summary>
        /// Checks whether the argument can be found in the list provided and, in
        /// some cases, moves it to the dictionary.
        /// </summary>
        /// <param name="args">Arguments to check.</param>
        /// <param name="remaining">Arguments that have not yet been found (and removed
        /// from the front of that list as they are found.</param>
        /// <param name="resolved">Dictionary of arguments that have been resolved.</param>
        /// <returns>True if the argument was found.</returns>
        internal override bool SearchServer(List<string> args, List<string> remaining, Dictionary<string, string> resolved)
        {
            // A missing mandatory value prints a usage line and returns false; the caller decides
            // what happens next.
            if (args.Count == 0)
            {
                Console.WriteLine(" Usage error: no value provided for mandatory argument '" + Name + "'");
                return false;
            }

            var val = args[0];
            // Dictionary.Add throws if an argument with this name was already resolved, so
            // argument names of one command must be unique.
            resolved.Add(Name, val);
            // Remove drops the first matching string, which is args[0] itself, so the next
            // argument sees the next value.
            args.Remove(val);

            return true;
        }

        /// <summary>
        /// Returns the name of the argument.
        /// </summary>
        /// <returns>Argumen's name in angle brackets.</returns>
        public override string ToString()
        {
            // Angle brackets mark mandatory arguments in help; the bracketed length is what the
            // help column width is based on.
            return string.Format("<{0}>", Name);
        }
        #endregion
    }
}
