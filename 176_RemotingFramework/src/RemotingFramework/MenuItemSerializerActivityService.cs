namespace PRIRORA.RemotingFramework
{
    using System;

    /// <summary>
    /// The activity service descriptor definition.
    /// </summary>
    internal abstract class MenuItemSerializerActivityService : PRIRORA.RemotingFramework.IDescribesService
    {
        #region Constructors and Destructors

        /// <summary>
        ///    Initializes a new instance of the <see cref="MenuItemSerializerActivityService"/> class.
        /// </summary>
        protected MenuItemSerializerActivityService()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The ServiceType getter.
        /// </summary>
        public Type ServiceType
        {
            get
            {
                // Reading this property always throws NotSupportedException, and derived classes
                // cannot replace it because it is not virtual.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The ServiceContractType getter.
        /// </summary>
        public Type ServiceContractType
        {
            get
            {
                // Also always throws NotSupportedException and is not virtual.
                throw new NotSupportedException();
            }
        }

        #endregion
    }
}
