namespace PRIRORA.Diagnostics
{
    using System;
    using System.Linq;

    using PRIRORA.CmdInterp;
    using PRIRORA.Diagnostics.DispatcherWork;

    /// <summary>
    /// An instance of this class provides the "methods" command.
    /// </summary>
    internal sealed class ConfigContext
    {
        #region Data

        /// <summary>
        /// The name of the optional filter argument.
        /// </summary>
        private const string filter = "filter";

        /// <summary>
        /// The <see cref="DispatcherProfiler"/> instance associated with this instance.
        /// </summary>
        private readonly DispatcherProfiler dispatcherProfiler;

        /// <summary>
        /// The <see cref="Cmd"/> property value.
        /// </summary>
        private Cmd cmd;
        #endregion

        #region Construction

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="dispatcherProfiler">
        /// The <see cref="DispatcherProfiler"/> instance.
        /// </param>
        public ConfigContext(DispatcherProfiler dispatcherProfiler)
        {
            this.dispatcherProfiler = dispatcherProfiler;
            this.Cmd = new Cmd(
                "METHods",
                "Prints unique methods that have been called by dispatcher operations.",
                this.CheckAction,
                new Argument[]
                    {
                        new OptionalArgument(ConfigContext.filter, "Only methods containing the provided string will be displayed.")
                    });
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="Cmd"/> instance implementing the program's functionality
        /// for the context in question.
        /// </summary>
        public Cmd Cmd
        {
            get
            {
                return this.cmd;
            }

            private set
            {
                this.cmd = value;
            }
        }

        #endregion

        #region Command Implementation

        /// <summary>
        /// Implements the functionality of the command described by this instance.
        /// </summary>
        /// <param name="values">
        /// Argument values.
        /// </param>
        private void CheckAction(UserArgumentValues values)
        {
            // AsEnumerable lets the optional Where below be assigned back to the same variable.
            var entries = this.dispatcherProfiler.BuildImage.RegisterReference.AsEnumerable();

            string filter;
            // The local hides the constant of the same name; the qualified ConfigContext.filter
            // still reads the argument name.
            if (values.GetValueForArgument(ConfigContext.filter, out filter))
                entries = entries.Where(entry => entry.Contains(filter));

            // Sorted by the default string ordering so the listing is stable between runs.
            foreach (var entry in entries.OrderBy(entry => entry))
                Console.WriteLine(entry);
        }

        #endregion
    }
}
