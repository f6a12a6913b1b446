using System;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    /// Describes a condition service whose type and contract are not specified directly.
    /// </summary>
    /// <seealso cref="PRIRORA.RemotingFramework.IDescribesService" />
    abstract class DockingPaneSiteConditionInfo : PRIRORA.RemotingFramework.IDescribesService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DockingPaneSiteConditionInfo"/> class.
        /// </summary>
        protected DockingPaneSiteConditionInfo()
        {
        }

        /// <summary>
        /// Gets the type of the service.
        /// </summary>
        /// <value>The type of the service.</value>
        /// <exception cref="System.NotSupportedException">
        /// Condition services are specific by their context. They are not specified directly.
        /// </exception>
        public Type ServiceType
        {
            get
            {
                // Every read throws, so code that handles IDescribesService values generically
                // must expect NotSupportedException from this type.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the type of the condition's contract.
        /// </summary>
        /// <value>The type of the condition's contract.</value>
        /// <exception cref="System.NotSupportedException">
        /// Condition services are not supported directly. Therefore contracts are not.
        /// </exception>
        public Type ServiceContractType
        {
            get
            {
                // Refused for the same reason as ServiceType; the property is not virtual, so
                // derived classes cannot supply a contract through it.
                throw new NotSupportedException();
            }
        }
    }
}
