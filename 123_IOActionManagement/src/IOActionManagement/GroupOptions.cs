namespace IOActionManagement
{
    /// <summary>
    ///     Implements <see cref="ConnectionCollection{TActionContext, TActionEventArgs}" />
    /// </summary>
    /// <typeparam name="TActionContext">
    ///     The type of the action context
    /// </typeparam>
    /// <typeparam name="TActionEventArgs">
    ///     The type of action arguments
    /// </typeparam>
    internal abstract class GroupOptions<TActionContext, TActionEventArgs> : ConnectionCollection<TActionContext, TActionEventArgs>
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="GroupOptions{TActionContext,TActionEventArgs}" /> class
        /// </summary>
        private GroupOptions()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Checks whether provided <paramref name="c" /> can be processed
        /// </summary>
        /// <param name="c">
        ///     The action arguments.
        /// </param>
        /// <returns>
        ///     Always false
        /// </returns>
        public override bool DisableNode(TActionEventArgs c)
        {
            // This base rejects every argument type. With only a private constructor, no class
            // outside this one can derive from it.
            return false;
        }

        #endregion
    }
}
