namespace RehearseMode
{
    #region Using Directives

    using System;

    using SolraLor;

    using NetworkTypes;

    #endregion

    /// <summary>
    /// The <c>assigner builder list</c> class.
    /// </summary>
    internal abstract class BuilderListBuilderType : Client
    {
        /// <summary>
        /// The <c>default constructor.</c>
        /// </summary>
        protected BuilderListBuilderType()
        {
        }

        /// <summary>
        /// Gets the rehearsal paths specifier.
        /// </summary>
        /// <exception cref="NotSupportedException">Not supported.</exception>
        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier
        {
            // Every member here throws, so a subclass must override whichever of them its callers
            // actually use.
            get
            {
                // Callers that reach this base getter get an exception instead of a null
                // specifier.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets regularity from the address.
        /// </summary>
        /// <exception cref="NotSupportedException">Not supported.</exception>
        public override AssignerRegularity GetRegularityFromAddress(Address address)
        {
            // The address is not inspected; every call throws whatever it is.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the assigner control location.
        /// </summary>
        /// <exception cref="NotSupportedException">Not supported.</exception>
        public override AssignerControlLocation AssignerControlLocation => throw new NotSupportedException();

        /// <summary>
        /// Gets the assigner function location.
        /// </summary>
        /// <exception cref="NotSupportedException">Not supported.</exception>
        public override AssignerFunctionLocation AssignerFunctionLocation => throw new NotSupportedException();
    }
}
