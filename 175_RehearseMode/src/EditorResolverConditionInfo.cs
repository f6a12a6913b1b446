/*
 * Abstract Client base in which all four overridden members (the rehearsal paths specifier, the
 * address-to-regularity lookup and both assigner locations) throw NotSupportedException.
 */
using System;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;

namespace RehearseMode
{
    /// <summary>
    /// Base client whose assigner members are not supported.
    /// </summary>
    internal abstract class EditorResolverConditionInfo : Client
    {
        protected EditorResolverConditionInfo()
        { }
        #region Abstract

        /// <summary>
        /// Subclasses inherit these throwing members unless they override them again, so any
        /// generic use of a Client's rehearsal members must not reach such a subclass.
        /// </summary>
        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier
        {
            get { throw new NotSupportedException(); }
        }

        public override AssignerRegularity GetRegularityFromAddress(Address address)
        {
            throw new NotSupportedException();
        }

        public override AssignerControlLocation AssignerControlLocation
        {
            get { throw new NotSupportedException(); }
        }

        public override AssignerFunctionLocation AssignerFunctionLocation
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
    }

}
