using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace RehearseMode
{
    /// <summary>
    /// Client base whose routing members are not supported
    /// </summary>
    abstract class UnsupportedRehearseModeClient : PRIRORA.RehearseMode.RehearseModeClient
    {
        #region Protected constructors
        /// <summary>
        /// Protected constructor
        /// </summary>
        protected UnsupportedRehearseModeClient()
        {
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Not supported
        /// </summary>
        public override PRIRORA.RehearseMode.ISpecifiesRehearsalPaths RehearsalPathsSpecifier
        {
            // This and the overrides below throw for every call, so derived clients must not be
            // used where routing members are read.
            get { throw new NotSupportedException(); }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Not supported
        /// </summary>
        public override AssignerRegularity GetRegularityFromAddress(Address address)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Not supported
        /// </summary>
        public override AssignerControlLocation AssignerControlLocation
        {
            get { throw new NotSupportedException(); }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Not supported
        /// </summary>
        public override AssignerFunctionLocation AssignerFunctionLocation
        {
            get { throw new NotSupportedException(); }
        }
        #endregion
    }
}
