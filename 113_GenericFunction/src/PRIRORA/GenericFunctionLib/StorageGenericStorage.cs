namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Base for storages that need to reach the function they belong to. The function is fixed for
    /// the storage's lifetime.
    /// </summary>
    public abstract class StorageGenericStorage : GenericStorage
    {
        #region Constructors

        protected StorageGenericStorage(GenericFunction genericFunction)
        {
            this.genericFunction = genericFunction;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the generic function associated with this generic storage.
        /// </summary>
        /// <value>The generic function of this generic storage.</value>
        public GenericFunction GenericFunction => genericFunction;

        #endregion

        #region Fields

        private readonly GenericFunction genericFunction;

        #endregion
    }
}
