namespace PRIRORA.IODevice
{
    /// <summary>
    /// Provides the factory and the behaviours to associate with a function.
    /// </summary>
    internal sealed class ProjectTokenServerLayout
    {
        #region Fields

        /// <summary>
        /// The default instance.
        /// </summary>
        public static readonly ProjectTokenServerLayout nextPropStore = new ProjectTokenServerLayout();

        /// <summary>
        /// Null when no factory applies; callers skip entries without a factory.
        /// </summary>
        private FileTokenServerLayout factory;
        /// <summary>
        /// Shared with the cache of per-field tokens, so consumers should copy the array before
        /// handing it on.
        /// </summary>
        private object[] behaviours;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the factory instance.
        /// </summary>
        public FileTokenServerLayout Factory
        {
            get { return factory; }
            set { factory = value; }
        }

        /// <summary>
        /// Gets the behaviours associated with a function.
        /// </summary>
        public object[] Behaviours
        {
            get { return behaviours; }
            set { behaviours = value; }
        }

        #endregion
    }
}
