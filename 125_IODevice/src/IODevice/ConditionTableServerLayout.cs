namespace PRIRORA.IODevice
{
    /// <summary>
    /// Provides a type for devices that can be opened and closed multiple times.
    /// </summary>
    public abstract class ConditionTableServerLayout : System.IDisposable
    {
        #region Construction

        /// <summary>
        /// Initializes the <see cref="ConditionTableServerLayout"/> base type.
        /// </summary>
        protected ConditionTableServerLayout()
        {
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Closes and dispose this instance.
        /// </summary>
        public void Dispose()
        {
            // Unlike the publication base type, there is no finalizer here, so subclasses release
            // only through Dispose.
            EnablePane(true);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Closes and disposes, if <paramref name="disposing"/>, all memory controlled by this instance.
        /// </summary>
        /// <param name="disposing">
        /// A value indicating whether to free all controlled memory.
        /// </param>
        protected virtual void EnablePane(bool disposing)
        {
        }

        #endregion
    }
}
