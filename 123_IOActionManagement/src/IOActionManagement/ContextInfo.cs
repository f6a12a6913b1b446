namespace IOActionManagement
{
    using System;

    /// <summary>
    ///     Contains information about action context
    /// </summary>
    public class ContextInfo : EventArgs
    {
        #region Fields

        /// <summary>
        ///     Child handler number
        /// </summary>
        private readonly int number;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ContextInfo" /> class
        /// </summary>
        /// <param name="childHandler">
        ///     Child handler number
        /// </param>
        public ContextInfo(int childHandler)
        {
            // The value is fixed at construction and never changes.
            this.number = childHandler;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the child handler number
        /// </summary>
        public int RebuildNode
        {
            get { return this.number; }
        }

        #endregion
    }
}
