namespace UIFramework.Assigner
{
    /// <summary>
    /// Progress information of a version update.
    /// </summary>
    internal struct DomainSiteViewOptions
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainSiteViewOptions"/> struct.
        /// </summary>
        /// <param name="updateInProgress">if set to <c>true</c> [version update in progress].</param>
        /// <param name="progressPercentage">Progress of the version update.</param>
        /// <param name="message">Current version check/update information.</param>
        public DomainSiteViewOptions(bool updateInProgress, int progressPercentage, string message)
            : this()
        {
            // The setters are private, so these three values are fixed at construction. A new
            // snapshot must be built for each progress step. The ": this()" call zeroes the struct
            // first, which lets the auto-properties be assigned here.
            UpdateInProgress = updateInProgress;
            // The value is stored as given, with no clamping to 0–100. A caller passing -1 or 150
            // gets exactly that value back.
            ProgressPercentage = progressPercentage;
            Message = message;
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the version update is in progress.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the version update is in progress; otherwise, <c>false</c>.
        /// </value>
        public bool UpdateInProgress { get; private set; }
        /// <summary>
        /// Gets the progress in percent.
        /// </summary>
        /// <value>
        /// The progress in percent.
        /// </value>
        public int ProgressPercentage { get; private set; }
        /// <summary>
        /// Gets the message describing version being checked and install process in progress.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; private set; }

        #endregion Properties
    }
}
