using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Represents an optional argument to queries.
    /// </summary>
    public class PartitionLayout : RegistryProvider
    {
        /// <summary>
        /// Initialises a new instance of <see cref="PartitionLayout"/>.
        /// </summary>
        /// <param name="name">Argument name.</param>
        /// <param name="help">Help on what the argument is for and how to use it.</param>
        /// <param name="args">Format objects for help.</param>
        public PartitionLayout(string name, string help, params object[] args)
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
            // With no value left the argument is simply absent from the dictionary, and it still
            // counts as found.
            if (args.Count > 0)
            {
                var val = args[0];
                // Add throws if the same name was already resolved, so argument names of one
                // command must be unique.
                resolved.Add(Name, val);
                args.Remove(val);
            }

            return true;
        }

        /// <summary>
        /// Returns the name of the argument.
        /// </summary>
        /// <returns>Argumen's name in square brackets.</returns>
        public override string ToString()
        {
            // Square brackets mark optional arguments in help, beside the angle brackets of
            // mandatory ones.
            return string.Format("[{0}]", Name);
        }
        #endregion
    }
}
