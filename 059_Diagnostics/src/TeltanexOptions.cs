using System;

namespace PRIRORA.Diagnostics
{
    #region class DataLogEntry
    /// <summary>
    /// An entry in the list of captured data.
    /// </summary>
    internal class TeltanexOptions
    {
        /// <summary>
        /// This is when the data was captured.
        /// Note that this value is used to order the log, so if this
        /// is changed rememebr to change the rest of the code also.
        /// </summary>
        public readonly DateTime sessionPosition;

        /// <summary>
        /// The method calls count.
        /// </summary>
        private AddinLayout methodCalls;

        /// <summary>
        /// Initializes a new instance of the <see cref="TeltanexOptions"/> class.
        /// </summary>
        /// <param name="sessionPosition">The session time.</param>
        /// <param name="methodFullName">The method's entered in this profile.</param>
        public TeltanexOptions(DateTime sessionPosition, AddinLayout methodFullName)
        {
            // Passed to the private setter, so the profile cannot be replaced after construction.
            this.MethodCalls = methodFullName;
            // ShowIcon uses this time as a dictionary key, so two entries with the same time
            // collide.
            this.sessionPosition = sessionPosition;
        }

        /// <summary>
        /// Gets or sets the method used.
        /// </summary>
        /// <value>The method used.</value>
        public AddinLayout MethodCalls
        {
            get
            {
                return this.methodCalls;
            }

            private set
            {
                this.methodCalls = value;
            }
        }
    }
    #endregion
}
